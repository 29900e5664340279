// Stand-in for TIA Portal V14's Openness API (Siemens.Engineering.SW and .Compiler): a PLC's
// blocks, PLC data types and tag tables are the XML documents of its device folder, told apart by
// the element under Document, and its subfolders are their groups.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Siemens.Engineering.Compiler;
using Siemens.Engineering.SW.Blocks;
using Siemens.Engineering.SW.Tags;
using Siemens.Engineering.SW.Types;

namespace Siemens.Engineering.Compiler
{
    public interface ICompilable
    {
        void Compile();
    }
}

namespace Siemens.Engineering.SW
{
    public abstract class Software
    {
        public T GetService<T>() where T : class
        {
            return this as T;
        }
    }

    public class PlcSoftware : Software, ICompilable
    {
        internal PlcSoftware(DirectoryInfo folder)
        {
            BlockGroup = new PlcBlockGroup(folder);
            TypeGroup = new PlcTypeGroup(folder);
            TagTableGroup = new PlcTagTableGroup(folder);
        }

        public PlcBlockGroup BlockGroup { get; }
        public PlcTypeGroup TypeGroup { get; }
        public PlcTagTableGroup TagTableGroup { get; }

        // Compiling is TIA's work; the documents stay as they are.
        void ICompilable.Compile()
        {
        }
    }

    // One document of a device folder, named by its AttributeList/Name, or after its file when it
    // cannot be read.
    public abstract class PlcDocument
    {
        private readonly FileInfo file;

        internal PlcDocument(FileInfo file, string name)
        {
            this.file = file;
            Name = name;
        }

        public string Name { get; }

        // A document that is not well-formed XML throws here, as TIA refuses a block it cannot export.
        public void Export(FileInfo path, ExportOptions options)
        {
            XmlDocument document = new XmlDocument();
            document.Load(file.FullName);
            document.Save(path.FullName);
        }

        // The documents in folder whose element under Document ("" when unreadable) is of a kind.
        internal static List<T> In<T>(DirectoryInfo folder, Func<string, bool> ofKind, Func<FileInfo, string, T> create)
        {
            List<T> documents = new List<T>();
            foreach (FileInfo file in folder.GetFiles("*.xml"))
            {
                XmlNode element = Read(file)?.SelectSingleNode("/Document/*[starts-with(name(), 'SW.')]");
                if (ofKind(element?.Name ?? ""))
                {
                    documents.Add(create(file, element?.SelectSingleNode("AttributeList/Name")?.InnerText ?? Path.GetFileNameWithoutExtension(file.Name)));
                }
            }
            return documents;
        }

        private static XmlDocument Read(FileInfo file)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(file.FullName);
                return document;
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}

namespace Siemens.Engineering.SW.Blocks
{
    public class PlcBlockGroup
    {
        internal PlcBlockGroup(DirectoryInfo folder)
        {
            Name = folder.Name;
            Blocks = PlcDocument.In(folder, kind => !kind.StartsWith("SW.Types.") && !kind.StartsWith("SW.Tags."), (file, name) => new PlcBlock(file, name));
            Groups = folder.GetDirectories().Select(d => new PlcBlockGroup(d)).ToList();
        }

        public string Name { get; }
        public IEnumerable<PlcBlock> Blocks { get; }
        public IEnumerable<PlcBlockGroup> Groups { get; }
    }

    public class PlcBlock : PlcDocument
    {
        internal PlcBlock(FileInfo file, string name) : base(file, name)
        {
        }
    }
}

namespace Siemens.Engineering.SW.Types
{
    public class PlcTypeGroup
    {
        internal PlcTypeGroup(DirectoryInfo folder)
        {
            Name = folder.Name;
            Types = PlcDocument.In(folder, kind => kind.StartsWith("SW.Types."), (file, name) => new PlcType(file, name));
            Groups = folder.GetDirectories().Select(d => new PlcTypeGroup(d)).ToList();
        }

        public string Name { get; }
        public IEnumerable<PlcType> Types { get; }
        public IEnumerable<PlcTypeGroup> Groups { get; }
    }

    public class PlcType : PlcDocument
    {
        internal PlcType(FileInfo file, string name) : base(file, name)
        {
        }
    }
}

namespace Siemens.Engineering.SW.Tags
{
    public class PlcTagTableGroup
    {
        internal PlcTagTableGroup(DirectoryInfo folder)
        {
            Name = folder.Name;
            TagTables = PlcDocument.In(folder, kind => kind.StartsWith("SW.Tags."), (file, name) => new PlcTagTable(file, name));
            Groups = folder.GetDirectories().Select(d => new PlcTagTableGroup(d)).ToList();
        }

        public string Name { get; }
        public IEnumerable<PlcTagTable> TagTables { get; }
        public IEnumerable<PlcTagTableGroup> Groups { get; }
    }

    public class PlcTagTable : PlcDocument
    {
        internal PlcTagTable(FileInfo file, string name) : base(file, name)
        {
        }
    }
}
