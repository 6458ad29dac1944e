namespace QUALETRO.Types
{
    /// <summary>
    /// The front-panel action button a module is bound to; None when it is bound to none.
    /// </summary>
    public enum ActionButtonID
    {
        None,
        Action1,
        Action2,
        Action3,
        Action4,
        Action5,
        Action6,
        Action7,
        Action8,
        Action9,
    }
}
