/*
 * Holds the compiler's settings and its opened inputs. The constructor records the category and
 * makes sure a per-process temporary directory exists. LoadFromOptions then reads reference names,
 * resources, the code page, source files and the target, entry point, output, debug, stop and pdb
 * options from Options. The encoding chosen there is used when opening each source file, so
 * GetCodeSourceFromFileName depends on LoadFromOptions having set it. The remaining properties are
 * plain getters and setters that other parts of the compiler read or override.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Lexer;
using Dorlalix.Fore.Util;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace Dorlalix.Fore
{
    public class CompilationConfig
    {
        private IList<string> modules = new List<string>();
        private string response;
        private bool check;
        private string codepage;
        private bool debug;
        private bool help;
        private IList<string> libraries = new List<string>();
        private string main;
        private bool noconfig;
        private IList<string> nowarns = new List<string>();
        private string outfile;
        private string pdb;
        private bool recurse;
        private IAssemblyLoader referenceLoader;
        /// <summary>
        /// Defaults that stay in effect when LoadFromOptions is not called or throws before
        /// reaching the string options: target "exe" and an empty entry point.
        /// </summary>
        private string target = "exe";
        private string entryPoint = string.Empty;
        /// <summary>
        /// Typed as object; LoadFromOptions appends the reference option values to it as strings.
        /// </summary>
        private IList<object> references = new List<object>();
        private IList<IResStream> resources = new List<IResStream>();
        private int warningLevel;
        private IList<string> warnAsErrors = new List<string>();
        private string stopPhase;
        private Encoding encoding;

        public CompilationConfig(int Category)
        {
            this.Category = Category;
            // The directory is the system temp path, a backslash and the current process id, so
            // two compiler processes get separate folders; CreateDirectory runs only when the
            // folder is missing.
            TempDir = System.IO.Path.GetTempPath() + @"\" + Process.GetCurrentProcess().Id;
            if (!Directory.Exists(TempDir))
            {
                Directory.CreateDirectory(TempDir);
            }
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public int Category { get; private set; }

        public string TempDir { get; set; }

        /// <summary>
        /// Appends without clearing, so calling LoadFromOptions twice adds the references and
        /// sources a second time.
        /// </summary>
        private static void FillList<T>(IList<T> dest, IEnumerable<T> source)
        {
            foreach (T item in source)
            {
                dest.Add(item);
            }
        }

        private IList<ICodeSource> codeSources = new List<ICodeSource>();

        /// <summary>
        /// Opens the file with the encoding chosen by LoadFromOptions, which therefore has to run
        /// first. An IO failure such as a missing file gives null, and the caller reports that file.
        /// </summary>
        public ICodeSource GetCodeSourceFromFileName(string fileName)
        {
            try
            {
                // The reader is not closed here; it stays open inside the returned code source.
                var sr = new StreamReader(fileName, encoding);

                return new InternalReaderCodeSource(fileName, sr);
            }
            catch (IOException)
            {
                return null;
            }
        }
        /// <summary>
        /// Unlike source files, a missing resource file gives null without raising; the stream
        /// opened with FileMode.Open stays open inside the returned resource stream.
        /// </summary>
        public static IResStream GetResourcesStreamFromFileName(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    var fs = new FileStream(fileName, System.IO.FileMode.Open);
                
                    return new ReaderResoureStream(fileName, fs);
                }
                else
                {
                    return null;
                }
            }
            catch (IOException)
            {
                return null;
            }
        }

        public void LoadFromOptions(Options op)
        {
            // This local list shadows the modules field, which is left unchanged; the reference
            // values reach only references.
            List<string> modules = new List<string>();
            FillList(modules, op.ReadStringListOption("reference"));
            FillList<object>(references, modules.ToArray());

            IList<string> resorceFiles = new List<string>();
            FillList(resorceFiles, op.ReadStringListOption("resource"));
            try
            {
                // Encoding.GetEncoding takes the codepage option as a name; an unknown name raises
                // ArgumentException, which becomes an option error here. The encoding has to be
                // set before the source loop below opens files.
                encoding = Encoding.GetEncoding(op.ReadStringOption("codepage"));
            }
            catch (ArgumentException)
            {
                throw new OptionWrongFormatException("неправильно задана кодировка");
            }

            IList<string> sourceFileNames = op.ReadSourceFiles();
            // A source file that cannot be opened is reported as an option error.
            foreach (string sourceFileName in sourceFileNames)
            {
                ICodeSource codeSource = GetCodeSourceFromFileName(sourceFileName);
                if (codeSource != null)
                {
                    codeSources.Add(codeSource);
                }
                else
                {
                    throw new OptionWrongFormatException("не удалось открыть файл " + sourceFileName);
                }
            }

            // Resource files that cannot be opened are skipped silently, so compilation goes on
            // without them.
            foreach (string resFileName in resorceFiles)
            {
                IResStream resorceStreams = GetResourcesStreamFromFileName(resFileName);
                if (resorceStreams != null)
                {
                    resources.Add(resorceStreams);
                }
            }

            // These options are read last, so an error above leaves them at their defaults.
            target = op.ReadStringOption("target");
            entryPoint = op.ReadStringOption("entrypoint");
            outfile = op.ReadStringOption("outfile");
            debug = op.ReadBoolOption("debug");
            stopPhase = op.ReadStringOption("stop");
            pdb = op.ReadStringOption("pdb");
        }

        public string Response
        {
            get { return response; }
            set { response = value; }
        }

        public IList<string> Modules
        {
            get { return modules; }
            set { modules = value; }
        }

        public bool Check
        {
            get { return check; }
            set { check = value; }
        }

        public string Codepage
        {
            get { return codepage; }
            set { codepage = value; }
        }

        public bool Debug
        {
            get { return debug; }
            set { debug = value; }
        }

        public bool Help
        {
            get { return help; }
            set { help = value; }
        }

        public IList<string> Libraries
        {
            get { return libraries; }
            set { libraries = value; }
        }

        public string Main
        {
            get { return main; }
            set { main = value; }
        }

        public bool Noconfig
        {
            get { return noconfig; }
            set { noconfig = value; }
        }

        public IList<string> Nowarns
        {
            get { return nowarns; }
            set { nowarns = value; }
        }

        public string Outfile
        {
            get { return outfile; }
            set { outfile = value; }
        }

        public string Pdb
        {
            get { return pdb; }
            set { pdb = value; }
        }

        public bool Recurse
        {
            get { return recurse; }
            set { recurse = value; }
        }

        public IAssemblyLoader ReferenceLoader
        {
            get { return referenceLoader; }
            set { referenceLoader = value; }
        }

        public IList<Object> References
        {
            get { return references; }
            set { references = value; }
        }

        public IList<IResStream> Resources
        {
            get { return resources; }
            set { resources = value; }
        }

        public string Target
        {
            get { return target; }
            set { target = value; }
        }

        public int WarningLevel
        {
            get { return warningLevel; }
            set { warningLevel = value; }
        }

        public IList<string> WarnAsErrors
        {
            get { return warnAsErrors; }
            set { warnAsErrors = value; }
        }

        public string StopPhase
        {
            get { return stopPhase; }
            set { stopPhase = value; }
        }

        public IList<ICodeSource> CodeSources
        {
            get { return codeSources; }
            set { codeSources = value; }
        }

        public string EntryPoint
        {
            get { return entryPoint; }
            set { entryPoint = value; }
        }

        /// <summary>
        /// Not set by LoadFromOptions; it stays empty unless assigned through the property.
        /// </summary>
        private string defaultNamespace = "";
        public string DefaultNamespace
        {
            get { return defaultNamespace; }
            set { defaultNamespace = value; }
        }
    }
}
