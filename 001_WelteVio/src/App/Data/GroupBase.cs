/*
 * Abstract Chunk subclass shared by the group chunks; it adds no members.
 */
using App.Data;

namespace App.Data
{
    internal abstract class GroupBase : Chunk
    {
        protected GroupBase()
        {
        }
    }
}
