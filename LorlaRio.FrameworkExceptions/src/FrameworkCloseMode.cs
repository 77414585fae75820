using System;


namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// Gives the mode when the framework closes on system exit.
    /// </summary>
    [Flags]
    [DocfxBrowsable]
    public enum FrameworkCloseMode
    {
        /// <summary>
        /// Normal close on program exit.
        /// </summary>
        [DocfxBrowsable]
        Close = 0b_0_0000_0000,

        /// <summary>
        /// Restart on program exit.
        /// </summary>
        [DocfxBrowsable]
        Restart = 0b_0_0000_0001,

        /// <summary>
        /// Keeps any user login on restart the application.
        /// </summary>
        [DocfxBrowsable]
        KeepUserLogin = 0b_0_0000_0010,
    }
}
