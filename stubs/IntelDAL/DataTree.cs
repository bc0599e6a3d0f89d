// Part of the Intel DAL stand-in (stubs/IntelDAL): not Intel DAL, only the calls that ITP2commands makes.
using System.Collections.Generic;
using Intel.DAL.Common.IState;

namespace Intel.DAL.Common.IState
{
    /// <summary>
    /// Moves over the results of a job.
    /// </summary>
    public interface IStateNav
    {
        /// <summary>Steps down to the first child of the current node.</summary>
        bool MoveToFirstChild();
    }

    /// <summary>
    /// Reads the results of a job.
    /// </summary>
    public interface IStateAccess
    {
        /// <summary>Reads the current node.</summary>
        object Read();

        /// <summary>Reads the current node's child of that name.</summary>
        object Read(string name);
    }
}

namespace Intel.DAL.Common.DataTree
{
    /// <summary>
    /// A named node of a job's results.
    /// </summary>
    internal class DataNode
    {
        internal string Name;
        internal object Value;
        internal DataNode Parent;
        internal List<DataNode> Children = new List<DataNode>();

        internal DataNode(string name, object value)
        {
            Name = name;
            Value = value;
        }

        internal DataNode Add(DataNode child)
        {
            child.Parent = this;
            Children.Add(child);
            return this;
        }
    }

    /// <summary>
    /// Navigates the results of a job, from their root down.
    /// </summary>
    public class TreeNav : IStateNav, IStateAccess
    {
        #region Members
        private DataNode current;
        #endregion

        #region Constructor
        internal TreeNav(DataNode root)
        {
            current = root;
        }
        #endregion

        #region Public Methods
        /// <summary>Steps down to the first child of that name.</summary>
        public bool MoveToChild(string name)
        {
            return MoveToChild(name, 0);
        }

        /// <summary>Steps down to the child of that name and index among its namesakes.</summary>
        public bool MoveToChild(string name, int index)
        {
            List<DataNode> namesakes = current.Children.FindAll(child => child.Name == name);
            if (index >= namesakes.Count)
            {
                return false;
            }
            current = namesakes[index];
            return true;
        }

        /// <summary>Steps down to the first child.</summary>
        public bool MoveToFirstChild()
        {
            if (current.Children.Count == 0)
            {
                return false;
            }
            current = current.Children[0];
            return true;
        }

        /// <summary>Steps on to the next sibling.</summary>
        public bool MoveToNextSibling()
        {
            if (current.Parent == null)
            {
                return false;
            }
            int index = current.Parent.Children.IndexOf(current) + 1;
            if (index >= current.Parent.Children.Count)
            {
                return false;
            }
            current = current.Parent.Children[index];
            return true;
        }

        /// <summary>Reads the current node.</summary>
        public object Read()
        {
            return current.Value;
        }

        /// <summary>Reads the current node's child of that name.</summary>
        public object Read(string name)
        {
            return current.Children.Find(child => child.Name == name).Value;
        }
        #endregion
    }
}
