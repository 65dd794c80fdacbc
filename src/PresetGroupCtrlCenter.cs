namespace DllSystemMan
{
    /// <summary>
    /// Preset group control centre: nothing in this module drives it beyond its making and release
    /// </summary>
    class PresetGroupCtrlCenter
    {
        public PresetGroupCtrlCenter(SystemMan sysMan)
        {
        }

        public void Dispose()
        {
        }
    }
}
