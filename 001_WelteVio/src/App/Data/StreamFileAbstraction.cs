namespace App.Data
{
    using System.IO;
    using TagLib;

    public sealed class StreamFileAbstraction : TagLib.File.IFileAbstraction
    {
        private string name;
        private Stream stream;
        
        public StreamFileAbstraction(string name, Stream stream)
        {
            this.name = name;
            this.stream = stream;
        
        }
        
        public string Name { get { return name; } }

        /// <summary>
        ///    Gets a readable stream for the file.
        /// </summary>
        /// <value>
        ///    A <see cref="System.IO.Stream"/> object to use when reading
        ///    from the file.
        /// </value>
        public Stream ReadStream { get { return stream; } }

        /// <summary>
        ///    Gets a writeable stream for the file.
        /// </summary>
        /// <value>
        ///    A <see cref="System.IO.Stream"/> object to use when writing
        ///    to the file.
        /// </value>
        public Stream WriteStream { get { return stream; } }

        /// <summary>
        ///    Does nothing; the stream is left open for its owner.
        /// </summary>
        /// <param name="stream">
        ///    A <see cref="Stream"/> object previously returned by
        ///    <see cref="ReadStream"/> or <see cref="WriteStream"/>.
        /// </param>
        public void CloseStream(Stream stream) {}
    }
}
