namespace dorbenor.tools.UI.Enums
{
    /// <summary>
    /// The declarations whose attachments UsunIZapiszPIT saves and deletes.
    /// </summary>
    public enum TypDeklaracjiDoUsuniecia
    {
        PIT11,
        IMIR
    }
}
