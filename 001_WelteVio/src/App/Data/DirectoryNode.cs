/*
 * Walks up the Parent chain, starting at this node, to the nearest enclosing TracksSection, or
 * returns null if there is none.
 */
using System;

namespace App.Data {
	public abstract class DirectoryNode : FileSystemNode {
		public DirectoryNode() : base() { }
		public DirectoryNode(String name) : base(name) { }

		internal virtual TracksSection FindParentFolder() {
			for (FileSystemNode node = this; node != null; node = node.Parent) {
				if (node is TracksSection) {
					return (TracksSection) node;
				}
			}

			return null;
		}
	}
}
