namespace WELLANO.GSatMicroLibrary
{
    /// <summary>
    /// On/off state of each of the device's five lights. In the LED mask the bits follow the
    /// order of these fields, bit 0 = GPS (see GSatMicro.GetLEDStatesFromBitMask).
    /// </summary>
    public class GSatMicroLEDStates
    {
        public bool GPS;
        public bool Message;
        public bool Power;
        public bool Satellite;
        public bool Alarm;
    }
}
