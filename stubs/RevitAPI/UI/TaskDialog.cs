// Stand-in for the Revit API: a message dialog, written to the console here.
using System;

namespace Autodesk.Revit.UI
{
    public class TaskDialog
    {
        public static void Show(string title, string mainInstruction) => Console.WriteLine($"{title}: {mainInstruction}");
    }
}
