namespace BrareRio.DB
{
    public abstract partial class ICdb
    {
        /// <summary>
        /// Returns the path of the file behind the Cdb, or null when there is none.
        /// </summary>
        public virtual string getPath() { return null; }

        /// <summary>
        /// Returns the path of the file behind the Cdb, or null when there is none.
        /// </summary>
        public virtual string Path { get { return null; } }
    }
}
