// Stands in for Autodesk Revit's API (Revit 2020): the attributes that mark external commands.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Automatic = 0,
        Manual = 1,
        ReadOnly = 2,
    }

    public enum RegenerationOption
    {
        Manual = 1,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
            Option = option;
        }

        public RegenerationOption Option { get; }
    }
}
