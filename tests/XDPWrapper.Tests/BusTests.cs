/*
 * Tests the wrapper's JTAG, register-bus and I2C calls against the simulated target. Most tests
 * get a fresh ITP2commands from ConnectionTests.Connect on the default target configuration; the
 * I2C tests call only InitializeI2C. Each value is written through one call and checked by reading
 * it back through another, so a wrong address, width or node on either side fails the test.
 */
using System;
using Intel.DAL.Services.Job;
using Intel.GALDETRO.Wrappers.XDPWrapper;
using Xunit;

namespace XDPWrapper.Tests
{
    /// <summary>
    /// JTAG IDCODE and boundary scan, CRB, UCRB and PCU registers, and I2C.
    /// </summary>
    public class BusTests
    {
        [Fact]
        public void IdcodeAnswersTheNodesOwnTap()
        {
            ITP2commands itp = ConnectionTests.Connect();

            // The thread is reached through its package's CPU TAP and the chipset through its own
            // PCH TAP, so the two IDCODEs differ.
            Assert.Equal(0x0A0B1013u, itp.Idcode(itp.LThreads[0]));
            Assert.Equal(0x08A8C013u, itp.Idcode(itp.LChipsets[0]));
        }

        [Fact]
        public void SamplePreloadReturnsThePinsThatExtestDrove()
        {
            ITP2commands itp = ConnectionTests.Connect();
            byte[] pins = { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };

            itp.Extest(itp.LThreads[0], 64, 0x00, pins);
            Assert.Equal(pins, itp.SamplePreload(itp.LThreads[0], 64, 0x01));
            // The default target has a single CPU TAP (see DeviceListsNameEachTapAndUncore), so
            // core 1 samples the same pins that thread 0 drove.
            Assert.Equal(pins, itp.SamplePreload(itp.LCores[1], 64, 0x01));
            // The chipset's TAP was never driven, so it keeps the all-zero pins it was built with.
            Assert.Equal(new byte[8], itp.SamplePreload(itp.LChipsets[0], 64, 0x01));
        }

        [Fact]
        public void CrbReadsBackAndSpansWidths()
        {
            ITP2commands itp = ConnectionTests.Connect();

            itp.WriteCRB32(itp.LThreads[0], 0x100, 0x11223344);
            itp.WriteCRB32(itp.LThreads[0], 0x104, 0x55667788);
            Assert.Equal(0x11223344u, itp.ReadCRB32(itp.LThreads[0], 0x100));
            // The two dwords combine little-endian: the one at 0x104 forms the high half, giving
            // 0x55667788_11223344.
            Assert.Equal(0x5566778811223344ul, itp.ReadCRB64(itp.LThreads[0], 0x100));

            itp.WriteCRB64(itp.LThreads[0], 0x200, 0x0102030405060708);
            Assert.Equal(0x0102030405060708ul, itp.ReadCRB64(itp.LThreads[0], 0x200));
            // The same holds in the other direction: the high dword of the 64-bit write reads back
            // at 0x204.
            Assert.Equal(0x01020304u, itp.ReadCRB32(itp.LThreads[0], 0x204));
            // Thread 1 has its own CRB space, so thread 0's write at 0x100 does not show up here.
            Assert.Equal(0u, itp.ReadCRB32(itp.LThreads[1], 0x100));
        }

        [Fact]
        public void UcrbAndPcuDataUseTheUncoresOwnSpaces()
        {
            ITP2commands itp = ConnectionTests.Connect();

            itp.WriteUCRB32(itp.LUncores[0], 0x100, 0xAABBCCDD);
            itp.WriteUCRB32(itp.LUncores[0], 0x104, 0x00112233);
            Assert.Equal(0xAABBCCDDu, itp.ReadUCRB32(itp.LUncores[0], 0x100));
            Assert.Equal(0x00112233AABBCCDDul, itp.ReadUCRB64(itp.LUncores[0], 0x100));
            // A UCRB write does not reach a thread's CRB space, even at the same address.
            Assert.Equal(0u, itp.ReadCRB32(itp.LThreads[0], 0x100));

            itp.WritePcuData(itp.LUncores[0], 0x100, 0xCAFE);
            Assert.Equal(0xCAFEu, itp.ReadPcuData(itp.LUncores[0], 0x100));
            // PCU data is a separate space as well: writing it at 0x100 leaves the UCRB value
            // there unchanged.
            Assert.Equal(0xAABBCCDDu, itp.ReadUCRB32(itp.LUncores[0], 0x100));
        }

        [Fact]
        public void I2CReadsBackWhatWasWrittenAtThePointer()
        {
            // I2C needs only InitializeI2C, not Initialize.
            ITP2commands itp = new ITP2commands();
            itp.InitializeI2C();

            // The first call stores 0x01 to 0x03 from offset 0x10. The second call reads two bytes
            // back from 0x10. The third call gives no offset, so it continues from the device's
            // pointer at 0x12: it gets 0x03 and then an unwritten 0x00.
            Assert.Null(itp.I2C(0xA0, true, 0, 0x10, 0x01, 0x02, 0x03));
            Assert.Equal(new byte[] { 0x01, 0x02 }, itp.I2C(0xA0, false, 2, 0x10));
            Assert.Equal(new byte[] { 0x03, 0x00 }, itp.I2C(0xA0, true, 2));
            // 0xA2 is a separate device with its own memory, so offset 0x10 is still zero there.
            Assert.Equal(new byte[] { 0x00 }, itp.I2C(0xA2, false, 1, 0x10));
        }

        [Fact]
        public void I2CFailsWithoutInitializeOrDevice()
        {
            Exception e = Assert.Throws<Exception>(() => new ITP2commands().I2C(0xA0, true, 1, 0x00));
            Assert.Equal("Call: 'InitializeI2C' prior to this function", e.Message);

            ITP2commands itp = new ITP2commands();
            itp.InitializeI2C();
            // 0xAE is not one of the default configuration's I2C devices, so the call fails with
            // this exception.
            Assert.Throws<RDPIErrorSignalReceivedException>(() => itp.I2C(0xAE, true, 1, 0x00));

            // Without hardware_id the simulated target has no debug port, and therefore no I2C
            // devices for InitializeI2C to find.
            ITP2commands noDebugPort = ConnectionTests.WithConfiguration("name = NoProbe\npackages = 1\ncores_per_package = 1\nthreads_per_core = 1\n");
            e = Assert.Throws<Exception>(() => noDebugPort.InitializeI2C());
            Assert.Equal("Canot find connected XDP-I2C device!", e.Message);
        }
    }
}
