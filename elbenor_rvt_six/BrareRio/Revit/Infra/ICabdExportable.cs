/*
 * Internal contract that returns a definition string built from optional integer parameters.
 */
namespace BrareRio.Revit.Infra
{
    internal interface ICabdExportable
    {
        string GetBrarerioDefinition(params int[] parameters);
    }
}
