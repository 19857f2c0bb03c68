namespace dorbenor.tools.UI.Enums
{
    /// <summary>
    /// The kind of dated employee feature that ImportCechyReferencyjnejWorker sets.
    /// </summary>
    public enum TypCechy
    {
        HistorycznaCechaReferencyjnaStruktury,
        HistorycznaCechaReferencyjnaPracownika,
        HistorycznaCecha
    }
}
