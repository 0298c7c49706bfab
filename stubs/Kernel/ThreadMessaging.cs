// Stand-in for the ThreadMessaging library (named memory-mapped files shared between processes),
// with the members the kernel calls (MTBCtrlRoot, MTBCtrlDevice). It hands on to
// System.IO.MemoryMappedFiles: a named map on Windows; elsewhere (Mono has no shared named maps)
// a file named after the map in the temp folder, so that processes on the machine share it.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Mmf = System.IO.MemoryMappedFiles;

namespace ThreadMessaging
{
    public class MemoryMappedFile : IDisposable
    {
        public enum FileAccess
        {
            ReadOnly,
            ReadWrite
        }

        private readonly Mmf.MemoryMappedFile m_Map;

        private MemoryMappedFile(Mmf.MemoryMappedFile map)
        {
            m_Map = map;
        }

        public static MemoryMappedFile CreateFile(string name, FileAccess access, int size)
        {
            Mmf.MemoryMappedFileAccess mapAccess = access == FileAccess.ReadOnly ? Mmf.MemoryMappedFileAccess.Read : Mmf.MemoryMappedFileAccess.ReadWrite;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return new MemoryMappedFile(Mmf.MemoryMappedFile.CreateOrOpen(name, size, mapAccess));
            string path = Path.Combine(Path.GetTempPath(), name + ".mmf");
            using (FileStream file = new FileStream(path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                if (file.Length < size)
                    file.SetLength(size);
            }
            return new MemoryMappedFile(Mmf.MemoryMappedFile.CreateFromFile(path, FileMode.Open, null, size, mapAccess));
        }

        public MemoryMappedFileView CreateView(int offset, int size, MemoryMappedFileView.ViewAccess access)
        {
            Mmf.MemoryMappedFileAccess viewAccess = access == MemoryMappedFileView.ViewAccess.ReadOnly ? Mmf.MemoryMappedFileAccess.Read : Mmf.MemoryMappedFileAccess.ReadWrite;
            return new MemoryMappedFileView(m_Map.CreateViewStream(offset, size, viewAccess));
        }

        public void Dispose()
        {
            m_Map.Dispose();
        }
    }

    public class MemoryMappedFileView : IDisposable
    {
        public enum ViewAccess
        {
            ReadOnly,
            ReadWrite
        }

        private readonly Stream m_Stream;

        internal MemoryMappedFileView(Stream stream)
        {
            m_Stream = stream;
        }

        public byte ReadByte(int offset)
        {
            m_Stream.Position = offset;
            return (byte)m_Stream.ReadByte();
        }

        public void WriteByte(byte value, int offset)
        {
            m_Stream.Position = offset;
            m_Stream.WriteByte(value);
            m_Stream.Flush();
        }

        public object ReadDeserialize(int offset)
        {
            m_Stream.Position = offset;
            return new BinaryFormatter().Deserialize(m_Stream);
        }

        public void WriteSerialize(object value, int offset)
        {
            m_Stream.Position = offset;
            new BinaryFormatter().Serialize(m_Stream, value);
            m_Stream.Flush();
        }

        public void Dispose()
        {
            m_Stream.Dispose();
        }
    }
}
