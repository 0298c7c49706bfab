// Stand-in for the ThreadMessaging library (named memory-mapped files shared between processes),
// with the members the kernel calls (MTBCtrlRoot, MTBCtrlDevice). It hands on to
// System.IO.MemoryMappedFiles: a named map on Windows; elsewhere (Mono has no shared named maps)
// a file named after the map in the temp folder, so that processes on the machine share it, kept
// as a named map is: it lives while a process holds it, so the first holder starts it empty.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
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

        // Elsewhere than on Windows: the map of each name this process holds, opened once, with
        // its file and the number of its holders here. Each holding process locks one byte of the
        // file, at its process id; the lock goes with the process, and with any handle of the
        // process on the file closed, so the file is opened once per process.
        private static readonly Dictionary<string, MemoryMappedFile> s_Held = new Dictionary<string, MemoryMappedFile>();
        private readonly string m_Name;
        private readonly FileStream m_File;
        private int m_Holders;

        private MemoryMappedFile(Mmf.MemoryMappedFile map)
        {
            m_Map = map;
        }

        private MemoryMappedFile(string name, FileStream file, Mmf.MemoryMappedFile map)
        {
            m_Name = name;
            m_File = file;
            m_Map = map;
        }

        public static MemoryMappedFile CreateFile(string name, FileAccess access, int size)
        {
            Mmf.MemoryMappedFileAccess mapAccess = access == FileAccess.ReadOnly ? Mmf.MemoryMappedFileAccess.Read : Mmf.MemoryMappedFileAccess.ReadWrite;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return new MemoryMappedFile(Mmf.MemoryMappedFile.CreateOrOpen(name, size, mapAccess));
            lock (s_Held)
            {
                MemoryMappedFile held;
                if (!s_Held.TryGetValue(name, out held))
                {
                    FileStream file = new FileStream(Path.Combine(Path.GetTempPath(), name + ".mmf"), FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite);
                    // byte 0 is taken while a process opens the map, so that one at a time looks
                    // for other holders
                    while (true)
                    {
                        try
                        {
                            file.Lock(0, 1);
                            break;
                        }
                        catch (IOException)
                        {
                            Thread.Sleep(10);
                        }
                    }
                    try
                    {
                        try
                        {
                            // no other process holds the map: what a former holder left is gone
                            file.Lock(1, int.MaxValue);
                            file.Unlock(1, int.MaxValue);
                            file.SetLength(0);
                        }
                        catch (IOException)
                        {
                        }
                        if (file.Length < size)
                            file.SetLength(size);
                        file.Lock(Process.GetCurrentProcess().Id, 1);
                    }
                    finally
                    {
                        file.Unlock(0, 1);
                    }
                    held = new MemoryMappedFile(name, file, Mmf.MemoryMappedFile.CreateFromFile(file, null, size, mapAccess, HandleInheritability.None, true));
                    s_Held[name] = held;
                }
                held.m_Holders++;
                return held;
            }
        }

        public MemoryMappedFileView CreateView(int offset, int size, MemoryMappedFileView.ViewAccess access)
        {
            Mmf.MemoryMappedFileAccess viewAccess = access == MemoryMappedFileView.ViewAccess.ReadOnly ? Mmf.MemoryMappedFileAccess.Read : Mmf.MemoryMappedFileAccess.ReadWrite;
            return new MemoryMappedFileView(m_Map.CreateViewStream(offset, size, viewAccess));
        }

        public void Dispose()
        {
            if (m_File == null)
            {
                m_Map.Dispose();
                return;
            }
            lock (s_Held)
            {
                if (--m_Holders > 0)
                    return;
                s_Held.Remove(m_Name);
                m_Map.Dispose();
                m_File.Dispose();
            }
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
