// Stand-in for the host framework's module base types (Agilent.ObtPhysics): the PIM base class,
// the interfaces the modules implement, and latch definitions. The real framework can't be had.
using System;

namespace Agilent.ObtPhysics
{
    public abstract class PimObject
    {
        public abstract string ModelName { get; }
        public abstract string SerialNumber { get; }
        public abstract Agilent.Physics.HwDeploymentType Type { get; }
        public abstract void Open();
        public abstract void Initialize();
        public abstract void Shutdown();
        public abstract bool FpgaVersionMismatch { get; }
        public abstract bool OFCalDataMissingFromEE { get; }
    }

    public interface IPimReceiver { }

    public interface IPimDiagAccess { }

    public interface IPimSharingResources { }

    /// <summary>
    /// What the host calls on a latch that a module hands out.
    /// </summary>
    public interface IPimLatchAccess
    {
        ulong Value { get; }
        bool Set(ulong value);
        bool Set(ulong[] buffer);
        bool Get(ulong[] buffer);
    }

    public enum LatchAccessType
    {
        ReadOnly,
        ReadWrite
    }

    /// <summary>
    /// A latch definition. Two definitions are equal when their names are, so a definition made
    /// from a name alone finds the full one in a dictionary.
    /// </summary>
    public class LatchDef
    {
        public LatchDef(string name)
        {
            Name = name;
        }

        public LatchDef(string name, string group, string register, LatchAccessType access, int bitOffset, int sizeInBits)
            : this(name)
        {
            SizeInBits = sizeInBits;
        }

        public LatchDef(string name, string group, string register, LatchAccessType access, int bitOffset, int sizeInBits,
            int unknown, Agilent.Physics.LatchType latchType)
            : this(name, group, register, access, bitOffset, sizeInBits)
        {
        }

        public string Name { get; }

        public int SizeInBits { get; }

        public override bool Equals(object obj)
        {
            return obj is LatchDef other && Name == other.Name;
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }
    }

    public abstract class LatchBase : IPimLatchAccess
    {
        protected LatchDef m_LatchDef;
        protected int m_NumberOfBytes;
        protected bool m_Lock;

        protected LatchBase(LatchDef latchDef)
        {
            m_LatchDef = latchDef;
            // Whole bytes that cover the width: 5 bits take 1 byte, 32 bits take 4.
            m_NumberOfBytes = (latchDef.SizeInBits + 7) / 8;
        }

        /// <summary>
        /// Set by the host: a locked latch keeps its contents when written.
        /// </summary>
        public bool Lock
        {
            get { return m_Lock; }
            set { m_Lock = value; }
        }

        public abstract ulong Value { get; }
        public abstract bool Set(ulong value);
        public abstract bool Set(ulong[] buffer);
        public abstract bool Get(ulong[] buffer);
    }
}

namespace Agilent.ObtPhysics.PimInterfaces
{
    public interface IPimSource { }
}

namespace Agilent.ObtPhysics.ModuleDriver.TRxModule
{
    public class VsaSetup { }
    public class ReceiverTriggerInSetting { }
    public class RxChannleFilterSetting { }
    public class SpecAcqSettings { }
    public class IQAcqSetting { }
    public class FFTAcqSetting { }
    public class PwrAcqSetting { }
    public class SourceTriggerInSetting { }

    public class PATestVsgSetup
    {
        public double ArbRmsValue { get; set; }
    }
}

namespace Agilent.ObtPhysics.ModuleDriver.TRxModule.Cal.Receiver
{
    public enum CalIDs_Receiver
    {
        IFFlatness,
        RFFlatness
    }
}
