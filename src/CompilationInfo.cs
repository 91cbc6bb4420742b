using System;
using System.Collections.Generic;

using Dorlalix.Fore.Ast;
using Dorlalix.Fore.CodeGen;
using Dorlalix.Fore.Lexer;
using Dorlalix.Fore.Semantic;
using Dorlalix.Fore.Util;

namespace Dorlalix.Fore
{
    /// <summary>
    /// Интегральный контейнер промежуточных данных почти всех методов, выполняющих компиляцию.
    /// </summary>
    public class CompilationInfo
    {
        /// <summary>
        /// One flag per thread, shared by every instance on that thread.
        /// </summary>
        [ThreadStatic]
        public static bool isUtilCall;

        // Это контейнер для небольших, редко используемых сведений о компиляции.
        private CompilationConfig compilationConfig;

        // Результат операций по компиляции, т.т. организованные сообщения и прочее.
        private CompilationResult compilationResult = new CompilationResult();
        
        // информация для сборки DLL и EXE
        private string versionInfo;

        // Список ссылок на метаданные.
        //      В списках добавление делается в голову списка, 
        //      поэтому загруженные сборки оказываются в порядке,
        //      обратном порядку загрузки.
        private AssemblyList systemLoadedAssemblies = new AssemblyList();
        private AssemblyList loadedAssemblies = new AssemblyList();

        CodeGenerator codeGenerator;
        Resolver resolver;

        PdbWriter pdbWriter = new PdbWriter();

        // Метаданные типов.
        // Использует loadedAssemblies
        CompilationTypes types = new CompilationTypes();

        // Добавить в компиляцию пространства имен.
        //      У пользователя не должно быть возможности удалять их.
        // Используется в процессе разбора - т.е. Parser + Semantic.
        CompilationNamespaces namespaces = new CompilationNamespaces();
        /// <summary>
        /// A second namespace set, kept separate from the main one.
        /// </summary>
        CompilationNamespaces foreNamespaces = new CompilationNamespaces();

        // Активировать все настройки по умолчанию для заданной категории.
        //      Z:          Один проход по всем исходным текстам для получения кэша метаданных.
        //      Deploy:     Компиляция в ДЛЛ для поставки в коробочном продукте.
        //      Loc:        Компиляция во временную сборку для тестирования по F5 в Интернете.
        //      DesView:    Компиляция во временную сборку для отображения объекта визуального дизайнера.
        public CompilationInfo(int Category)
        {
            compilationConfig = new CompilationConfig(Category);
            // The resolver is created with a reference to this context, so it must be built after
            // the config.
            resolver = new Resolver(this);
        }

        public string IntelisenceFileName = "";

        public FileLocation IntelisenceLocation;   // Для формирования интеллисенса. Она встала левее, чем курсор

        public string IntelisenceReadedString = "";

       public List<Node> IntelliChain = new List<Node>();

        public string VersionInfo
        {
            set { versionInfo = value; }
            get { return versionInfo; }
        }

        public Resolver Resolver
        {
            get { return resolver; }
            set { resolver = value; }
        }

        public CodeGenerator CodeGenerator
        {
            get { return codeGenerator; }

            set
            {
                codeGenerator = value;
                // Copies the current version string at assignment time; setting VersionInfo later
                // does not reach a generator already assigned.
                codeGenerator.VersionInfo = versionInfo;
            }
        }

        public CompilationNamespaces Namespaces
        {
            get { return namespaces; }
        }

        public CompilationNamespaces ForeNamespaces
        {
            get { return foreNamespaces; }
        }

        public AssemblyList GetLoadedAssemblies(bool bSystem)
        {
            if (bSystem)
            {
                return systemLoadedAssemblies;
            }

            return loadedAssemblies;
        }

        public PdbWriter PdbWriter
        {
            get { return pdbWriter; }
        }

        public int Category
        {
            get
            {
                // Reads through the property, so replacing CompilationConfig changes the reported
                // category.
                return CompilationConfig.Category;
            }
        }

        public CompilationConfig CompilationConfig
        {
            get { return compilationConfig; }
            set { compilationConfig = value; }
        }

        public CompilationResult CompilationResult
        {
            get { return compilationResult; }
            set { compilationResult = value; }
        }

        public IList<Dorlalix.Fore.Message.IMessageVisitor> VisitorChain
        {
            get { return visitorChain; }
            set {visitorChain = value;}
        }
        private IList<Dorlalix.Fore.Message.IMessageVisitor> visitorChain = new List<Dorlalix.Fore.Message.IMessageVisitor>();
    
        /// <summary>
        /// Текущий исходный код для компиляции.
        /// Используется в сообщениях об ошибках.
        /// </summary>
        public ICodeSource CurrentCodeSource { get; set; }

        /// <summary>
        /// Метаданные типов, видимых в этой компиляции.
        /// </summary>
        public CompilationTypes Types
        {
            get { return types; }
        }

        public DeferredSemantic DeferredSemantic = new DeferredSemantic();

        /// <summary>
        /// Marks the node as erroneous before recording the error; a null node just records the
        /// message.
        /// </summary>
        public void AddErrorMessage(string code, IList<string> messageParams, FileRange relatedLocation, Node node)
        {
            if (node != null)
            {
                node.IsErrorNode = true;
            }

            AddErrorMessage(code, messageParams, relatedLocation);
        }

        public void AddErrorMessage(string code, IList<string> messageParams, FileRange relatedLocation)
        {
            // An error always sets the result to BuildWithErrors, overriding warnings.
            compilationResult.ResultType = ResultType.BuildWithErrors;
            compilationResult.MessageBunch.Messages.Add(new Message.ErrorMessage(code, relatedLocation, messageParams));
        }

        public void AddErrorMessage(string code, FileRange relatedLocation, Node node, params string[] messageParams)
        {
            if (node != null)
            {
                node.IsErrorNode = true;
            }

            AddErrorMessage(code, relatedLocation, messageParams);
        }

		/// <summary>
		/// Copies the parameters into a new list so the message does not share the caller's array.
		/// </summary>
		public void AddErrorMessage(string code, FileRange relatedLocation, params string[] messageParams)
		{
            compilationResult.ResultType = ResultType.BuildWithErrors;

            var MessageList = new List<string>();
            MessageList.AddRange(messageParams);

            compilationResult.MessageBunch.Messages.Add(new Message.ErrorMessage(code, relatedLocation, MessageList));
		}

		public void AddWarningMessage(string code, FileRange relatedLocation, params string[] messageParams)
		{
            // A warning upgrades only BuildOk; it never downgrades a build that already has
            // errors.
            if (compilationResult.ResultType == ResultType.BuildOk)
            {
                compilationResult.ResultType = ResultType.BuildWithWarnings;
            }
            
            var MessageList = new List<string>();
            MessageList.AddRange(messageParams);

            compilationResult.MessageBunch.Messages.Add(new Message.WarningMessage(code, relatedLocation, MessageList));
        }

        /// <summary>
        /// Unlike the params overload, this one leaves the result type unchanged.
        /// </summary>
        public void AddWarningMessage(string code, IList<string> messageParams, FileRange relatedLocation)
        {
            compilationResult.MessageBunch.Messages.Add(new Message.WarningMessage(code, relatedLocation, messageParams));
        }

        /// <summary>
        /// Info messages never change the result type.
        /// </summary>
        public void AddInfoMessage(string code, IList<string> messageParams, FileRange relatedLocation)
        {
            compilationResult.MessageBunch.Messages.Add(new Message.InfoMessage(code, relatedLocation, messageParams));
        }
}

    //----------------------------------------------------------------------------------------------------
    /// <summary>
    /// Контейнер компиляции, используемый для сборки в память, будь то временная сборка
    /// для отладки в броузере или временная сборка с целью получить интеллисенсы.
    /// </summary>
    public class CompilationInfoMem : CompilationInfo
    {
        /// <summary>
        /// Category -1 is the value passed for in-memory builds.
        /// </summary>
        public CompilationInfoMem()
            : base(-1)
        {
        }
    }
}
