namespace MiteRex.Properties
{
    #region Device enums
    /// <summary>
    /// Motor driving the x stage (0 = cool muscle) (1 = faulhauber).
    /// </summary>
    public enum MotorTypes
    {
        CoolMuscle = 0,
        Faulhauber = 1
    }

    /// <summary>
    /// What the joystick board reports. XY, Z and Speed are the names SetReadMode sends
    /// (#ModeXY, #ModeZS, #ModeXS); they share the values of the modes the board answers with.
    /// </summary>
    public enum ControllerReadType
    {
        XY_Stage,
        X_Stage,
        Z_Stage,
        XY = XY_Stage,
        Z = Z_Stage,
        Speed = X_Stage
    }
    #endregion

    #region Saving enums
    /// <summary>
    /// Image format to save in. Index 2 (TIF) is the one saved with a pixel spacing.
    /// </summary>
    public enum ImgType
    {
        jpg,
        bmp,
        TIF,
        Bitmap
    }
    #endregion
}
