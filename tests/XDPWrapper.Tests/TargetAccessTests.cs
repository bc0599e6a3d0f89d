/*
 * Tests reading and writing target memory, IO ports, PCI configuration space, CPU registers, MSRs
 * and CPUID through a connection from ConnectionTests.Connect(). Each test opens its own
 * connection and expects untouched locations to read as zero, so a wrong address or width shows up
 * as data in a neighbouring location. The memory test also expects a write to leave DataSize at
 * the widest unit that divides the transfer size.
 */
using System;
using System.Linq;
using Intel.GALDETRO.Wrappers.XDPWrapper;
using Xunit;

namespace XDPWrapper.Tests
{
    /// <summary>
    /// Memory, IO ports, PCI configuration, CPU registers, MSRs and CPUID.
    /// </summary>
    public class TargetAccessTests
    {
        /// <summary>
        /// Each case expects the widest unit that divides size: 16 gives Qword, 12 gives Dword, 6
        /// gives Word and 3 gives Byte.
        /// </summary>
        [Theory]
        [InlineData(16, DataSize.Qword)]
        [InlineData(12, DataSize.Dword)]
        [InlineData(6, DataSize.Word)]
        [InlineData(3, DataSize.Byte)]
        public void MemoryReadsBackWhatWasWrittenAtEachWidth(int size, DataSize width)
        {
            ITP2commands itp = ConnectionTests.Connect();
            byte[] written = new byte[size];
            // Seeding with size gives the same bytes on every run of a case.
            new Random(size).NextBytes(written);

            itp.WriteTargetMemory(0x2001, written, size);
            Assert.Equal(width, itp.DataSize);
            // A read is expected to reset DataSize from this Byte back to the width of the read.
            itp.DataSize = DataSize.Byte;
            Assert.Equal(written, itp.ReadTargetMemory(0x2001, size));
            Assert.Equal(width, itp.DataSize);

            // One extra byte on each side must still read zero, so the write must not spill past
            // 0x2001..0x2000+size.
            byte[] around = itp.ReadTargetMemory(0x2000, size + 2);
            Assert.Equal(0, around[0]);
            Assert.Equal(written, around[1..(size + 1)]);
            Assert.Equal(0, around[size + 1]);
        }

        [Fact]
        public void MemoryWriteBiggerThanTheBufferFails()
        {
            ITP2commands itp = ConnectionTests.Connect();

            // Asking to write 8 bytes from a 4-byte buffer must throw a plain Exception with this
            // exact message.
            Exception e = Assert.Throws<Exception>(() => itp.WriteTargetMemory(0x3000, new byte[4], 8));
            Assert.Equal("Requested size can not be bigger than buffer size!", e.Message);
        }

        [Fact]
        public void IOReadsBackWhatWasWrittenLittleEndian()
        {
            ITP2commands itp = ConnectionTests.Connect();

            itp.WriteTargetIO(0x80, new byte[] { 0x11, 0x22, 0x33, 0x44 }, 4);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, itp.ReadTargetIO(0x80, 4));
            // The 4-byte write put 0x11 at port 0x80 up to 0x44 at 0x83, so two bytes from 0x81
            // are 0x22 0x33.
            Assert.Equal(new byte[] { 0x22, 0x33 }, itp.ReadTargetIO(0x81, 2));
            Assert.Equal(new byte[] { 0x44 }, itp.ReadTargetIO(0x83, 1));

            itp.WriteTargetIO(0x81, new byte[] { 0xAA, 0xBB }, 2);
            itp.WriteTargetIO(0x84, new byte[] { 0xCC }, 1);
            itp.WriteTargetIO(0x85, new byte[] { 0xDD, 0xEE, 0xFF }, 3);
            // Only 0x80 keeps its first value; the later writes overwrite 0x81-0x82 and fill
            // 0x84-0x87.
            Assert.Equal(new byte[] { 0x11, 0xAA, 0xBB, 0x44, 0xCC, 0xDD, 0xEE, 0xFF }, itp.ReadTargetIO(0x80, 8));
        }

        [Fact]
        public void PciConfigurationReadsBackAtItsOwnFunctionAndOffset()
        {
            ITP2commands itp = ConnectionTests.Connect();

            itp.WritePciDword(0, 0x1F, 3, 0x40, 0x11223344);
            Assert.Equal(0x11223344u, itp.ReadPciDword(0, 0x1F, 3, 0x40));
            // Changing only the first, third or fourth argument must reach a different, still-zero
            // dword.
            Assert.Equal(0u, itp.ReadPciDword(0, 0x1F, 2, 0x40));
            Assert.Equal(0u, itp.ReadPciDword(1, 0x1F, 3, 0x40));
            Assert.Equal(0u, itp.ReadPciDword(0, 0x1F, 3, 0x44));

            itp.WritePciByte(0, 0x1F, 3, 0x42, 0xAA);
            itp.WritePciWord(0, 0x1F, 3, 0x40, 0xBEEF);
            // The byte lands in bits 16-23 and the word in bits 0-15, so only the top byte 0x11
            // survives.
            Assert.Equal(0x11AABEEFu, itp.ReadPciDword(0, 0x1F, 3, 0x40));
            Assert.Equal(0x11AAu, itp.ReadPciWord(0, 0x1F, 3, 0x42));
            Assert.Equal(0xBEu, itp.ReadPciByte(0, 0x1F, 3, 0x41));
        }

        [Fact]
        public void CpuRegistersReadBackUntilReset()
        {
            ITP2commands itp = ConnectionTests.Connect();

            itp.WriteCpuRegister("rax", 0x0123456789ABCDEF);
            Assert.Equal(0x0123456789ABCDEFul, itp.ReadCpuRegister("rax"));
            Assert.Equal(0ul, itp.ReadCpuRegister("rbx"));

            itp.ResetTarget();
            // ResetTarget is expected to clear registers back to zero.
            Assert.Equal(0ul, itp.ReadCpuRegister("rax"));
        }

        [Fact]
        public void MsrReadsBackAllSixtyFourBits()
        {
            ITP2commands itp = ConnectionTests.Connect();

            itp.WriteMSR(0x1A0, 0xFEDCBA9876543210);
            Assert.Equal(0xFEDCBA9876543210ul, itp.ReadMSR(0x1A0));
            // The neighbouring MSR 0x1A1 stays zero, so the write touched only 0x1A0.
            Assert.Equal(0ul, itp.ReadMSR(0x1A1));
        }

        [Fact]
        public void CpuidAnswersTheConfiguredLeaves()
        {
            ITP2commands itp = ConnectionTests.Connect();

            Assert.Equal(0x16u, itp.CpuidEax(0));
            // Joining the little-endian bytes of EBX, EDX and ECX, in that order, gives the
            // 12-character vendor string.
            Assert.Equal("GenuineIntel", string.Concat(new[] { itp.CpuidEbx(0), itp.CpuidEdx(0), itp.CpuidEcx(0) }
                .Select(register => System.Text.Encoding.ASCII.GetString(BitConverter.GetBytes(register)))));
            Assert.Equal(0x029C6FBFu, itp.CpuidEbx(7, 0));
            Assert.Equal(0u, itp.CpuidEax(7, 1));

            // The overloads without arguments use the leaf from EAX and the subleaf from ECX, so
            // these writes select leaf 1, subleaf 0.
            itp.WriteCpuRegister("eax", 1);
            itp.WriteCpuRegister("ecx", 0);
            Assert.Equal(0x000906EAu, itp.CpuidEax());
            Assert.Equal(0xBFEBFBFFu, itp.CpuidEdx());
        }
    }
}
