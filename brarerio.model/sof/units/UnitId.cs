namespace sof.units
{
    /// <summary>
    /// A unit of the analysis data, by its numeric id as the model's variables store it (0 is
    /// undefined, 1 is general/unitless). The add-in only casts ids and maps them to Revit's
    /// display units, so no id is named here.
    /// </summary>
    public enum UnitId
    {
    }
}
