namespace BrareRio.Analysis.Import.Dialogs
{
    /// <summary>
    /// Identifies a reported task by its id and the name shown for it.
    /// </summary>
    public class TaskIdentifier<T>
    {
        public TaskIdentifier(T id, string name)
        {
            Id = id;
            Name = name;
        }

        public T Id { get; }

        public string Name { get; }
    }
}
