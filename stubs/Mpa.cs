// Stand-in for the host framework's external switch box (Agilent.ObtPhysics.Mpa). The box is a
// device that can't be had: SimulatedMpa remembers what the modules set up and derives its
// corrections and preamp ranging from the settings it is handed.
namespace Agilent.ObtPhysics.Mpa
{
    public enum MpaPreampLevel
    {
        Off,
        Low,
        High
    }

    public enum MpaRxInSwitch
    {
        RxIn1,
        RxIn2
    }

    public class MpaTxUserSetting
    {
        public double TxAmpCorrection { get; set; }
        public bool TxOutOn { get; set; }
        public bool UseGpsOut { get; set; }
        public bool TddMode { get; set; }
        public double Frequency { get; set; }
        public double Amplitude { get; set; }
    }

    public class MpaTxResult
    {
        public double Frequency { get; set; }
        public double Level { get; set; }
        public bool OutputOn { get; set; }
    }

    public interface IMpa
    {
        void UpdateTxTemperature();
        void GetTxCorrection(MpaTxUserSetting setting, out MpaTxResult result);
        void SetupTx(MpaTxResult result);
        void SetupRx(int inSwitch, MpaPreampLevel preampLevel);
        void UpdateRxTemperature();
        bool GetRxPreampAutoRange(double freq, ref double inputPower, ref double peak2avg, ref double mixerLevelOffset, ref MpaPreampLevel preampLevel);
    }

    public class SimulatedMpa : IMpa
    {
        public const double LowPreampGain = 15;
        public const double HighPreampGain = 30;

        public MpaTxResult LastTxSetup { get; private set; }
        public int RxInSwitch { get; private set; }
        public MpaPreampLevel RxPreampLevel { get; private set; }
        public int TxTemperatureUpdates { get; private set; }
        public int RxTemperatureUpdates { get; private set; }

        public void UpdateTxTemperature()
        {
            TxTemperatureUpdates++;
        }

        public void GetTxCorrection(MpaTxUserSetting setting, out MpaTxResult result)
        {
            result = new MpaTxResult
            {
                Frequency = setting.Frequency,
                Level = setting.Amplitude + setting.TxAmpCorrection,
                OutputOn = setting.TxOutOn
            };
        }

        public void SetupTx(MpaTxResult result)
        {
            LastTxSetup = result;
        }

        public void SetupRx(int inSwitch, MpaPreampLevel preampLevel)
        {
            RxInSwitch = inSwitch;
            RxPreampLevel = preampLevel;
        }

        public void UpdateRxTemperature()
        {
            RxTemperatureUpdates++;
        }

        /// <summary>
        /// Weak inputs get a preamp: below -40 dBm the high one, below -20 dBm the low one. The input
        /// power is raised by its gain; true when a preamp was switched in.
        /// </summary>
        public bool GetRxPreampAutoRange(double freq, ref double inputPower, ref double peak2avg, ref double mixerLevelOffset, ref MpaPreampLevel preampLevel)
        {
            double gain = 0;
            preampLevel = MpaPreampLevel.Off;
            if (inputPower < -40)
            {
                preampLevel = MpaPreampLevel.High;
                gain = HighPreampGain;
            }
            else if (inputPower < -20)
            {
                preampLevel = MpaPreampLevel.Low;
                gain = LowPreampGain;
            }
            inputPower += gain;
            return gain != 0;
        }
    }
}
