/*
 * A folder node that differs from its base only in its fallback name when it is constructed
 * without one.
 */
namespace App.Data
{
    public sealed class FolderNode : FileSystemNode2
    {
        public FolderNode() : base() { }
        public FolderNode(string name) : base(name) { }
        protected override string GetDefaultName()
        {
            return "TrackCollection";
        }
    }
}
