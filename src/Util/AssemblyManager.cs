using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dorlalix.Fore.Util
{
    /// <summary>
    /// Realiza una gestion de la lista de ensamblados disponibles.
    /// </summary>
    public class AssemblyManager
    {
        private AssemblyList assemblies = new AssemblyList();

        /// <summary>
        /// Libros (de espacio de usuario) cargados en la lista.
        /// </summary>
        public AssemblyList Assemblies
        {
            get
            {
                return assemblies;
            }
        }

        /// <summary>
        /// Añade un ensamblado a la lista, verificando que no este repetido o no sea nulo.
        /// </summary>
        /// <param name="bSystem">True, si el ensamblado es parte del espacio de sistema; de lo contrario false.</param>
        public void Add( bool bSystem, Assembly assembly )
        {
            // Null and already listed assemblies are skipped silently, so the first flag given for
            // an assembly is the one that stays.
            if ( assembly != null && !Assemblies.Contains( assembly ) )
                Assemblies.Add( bSystem, assembly );      
        }

        /// <summary>
        /// Añade un ensamblado a la lista, obteniéndolo a través de una interfaz asl, con la información en assemblyInfo
        /// </summary>
        public void Add( IAssemblyLoader asl, Object assemblyInfo )
        {
            if ( asl == null )
                throw new ArgumentNullException( "asl" );
            if ( assemblyInfo == null )
                throw new ArgumentNullException( "assemblyInfo" );

            Assembly Result = null;
            bool bSystem;
            // A false return from the loader means nothing was found; that input is skipped with
            // no exception.
            if ( asl.Load( assemblyInfo, out bSystem, out Result ) )
                Add( bSystem, Result );
        }

        /// <summary>
        /// Añade una colección de ensamblados a la lista utilizando cada ensamblado los datos
        /// a partir de una instancia de la interfaz IAssemblyLoader.
        /// </summary>
        public void AddRange( IAssemblyLoader asl, IEnumerable asmInfoCollectoion )
        {
            if ( asl == null )
                throw new ArgumentNullException( "asl" );
            if ( asmInfoCollectoion == null )
                throw new ArgumentNullException( "asmInfoCollectoion" );

            // Each element is passed through Add, so a null element throws ArgumentNullException
            // partway through and leaves earlier ones added.
            foreach ( object o in asmInfoCollectoion )
                Add( asl, o );
        }
    }

    /// <summary>
    /// Implementa la interfaz IAssemblyLoader de forma tal que no se realizan cargas
    /// a traves del sistema de archivos, sino que se accede directamente a la instancia de Assembly a través del objeto
    /// enviado en assemblyInfo.
    /// Se utiliza para cargar los ensamblados definidos en el sistema.
    /// </summary>
    public class AssemblyDirectLoader : IAssemblyLoader
    {
        /// <summary>
        /// Retorna en Result el ensamblado enviado en assemblyInfo.
        /// El valor de indicador bSystem se establece a FALSE siempre.
        /// No se devuelven nunca excepciones ni se escanea el sistema de archivos.
        /// Como resultado se devuelve siempre TRUE.
        /// </summary>
        /// <param name="bSystem">El valor establecido siempre es FALSE.</param>
        /// <returns>Siempre retorna TRUE.</returns>
        public bool Load( object assemblyInfo, out bool bSystem, out Assembly Result )
        {
            bSystem = false;
            // The cast throws InvalidCastException when assemblyInfo is not an Assembly, despite
            // the summary's no-exception wording.
            Result = (Assembly)assemblyInfo;
            return true;
        }
    }

    /// <summary>
    /// Implementa la interfaz IAssemblyLoader para las cargas de los ensamblados a partir del sistema de archivo.
    /// </summary>
    public class AssemblyFileSystemLoader : IAssemblyLoader
    {
        /// <summary>
        /// The runtime directory ends with a separator, so plain concatenation with the name builds
        /// a valid path.
        /// </summary>
        private static readonly string runtimeDir =
            RuntimeEnvironment.GetRuntimeDirectory();

        public int Category
        {
            get;
            private set;
        }

        /// <param name="Category">Id de la categoría que ha de tener cargada la dll.</param>
        public AssemblyFileSystemLoader(int Category)
        {
            this.Category = Category;
        }

        /// <summary>
        /// Carga en Result el ensamblado que coincida con el identificador enviado en assemblyInfo (nombre del assembly sin la extensión "dll").
        /// La búsqueda del ensamblado es realizada en el sistema de archivos de acuerdo con las siguientes reglas:
        /// Se comprueba la existencia del archivo en el directorio de ejecución del CLR /RuntimeEnvironment.GetRuntimeDirectory() + assemblyInfo.
        ///     Si existe se carga como ensamblado de sistema (bSystem = TRUE).
        /// Se comprueba la existencia del archvio en el directorio actual / assemblyInfo
        ///     Si existe se carga como ensamblado de usuario (bSystem = FALSE).
        /// Se comprueba la existencia en el caché de ensamblados asumiendo que el nombre del ensamblado 
        ///     coincida con el identificador dado (bSystem = TRUE).
        /// La existencia del archivo es comprobada después de haber realizado las tareas de carga del
        /// ensamblado mediante métodos que lanzan las excepciones cuando el archivo no es encontrado. Ver método Assembly.Load() / Assembly.LoadFrom().
        /// </summary>
        /// <param name="bSystem">False, la dll es de usuario; True, la dll reference necesaria para el entorno.</param>
        public bool Load( object assemblyInfo, out bool bSystem, out Assembly Result )
        {
            // The name is used as given; no extension is appended, so a file must match the
            // identifier exactly.
            string ass = ( string )assemblyInfo;
            Assembly assembly = null; // El ensamblado resultante o NULL si no se encuentra/carga.
            bool b = false;

            // Probe order is runtime folder, working folder, then cache; the first assembly that
            // loads wins and the loop stops.
            for ( short i = 0; i <= 2; i++ )
            {
                string val = string.Empty;
                // Only the cache step skips the File.Exists check, because Assembly.Load resolves
                // by name, not path.
                bool bUseCache = false; // Para la opción en la que se consultará el caché.

                switch ( i )
                {
                    case 0:
                        b = true;
                        val = runtimeDir + ass;
                        break;
                    case 1:
                        b = false;
                        val = ass;
                        break;
                    case 2:
                        b = true;
                        val = ass;
                        bUseCache = true;
                        break;
                }

                // Intentar cargar el archivo entrado sólo si existe en el sistema de archivos o bien si se ha de
                // utilizar el caché de ensamblados (bUseCache).
                if ( bUseCache || System.IO.File.Exists( val ) )
                {
                    // Limpiar el caché entre operaciones el lanzamiento de la excepción de tipo
                    // IO.FileNotFoundException.
                    try
                    {
                        // Only IOException and its subtypes, such as FileNotFoundException, are
                        // caught; a BadImageFormatException or name format error propagates to the
                        // caller.
                        if ( bUseCache )
                            assembly = Assembly.Load( new AssemblyName( val ) );
                        else
                            assembly = Assembly.LoadFrom( val );
                    }
                    catch ( System.IO.IOException )
                    {
                        assembly = null;
                    }

                    if ( assembly != null )
                        break;
                }
            }

            Result = assembly;
            // When nothing loads, b keeps the last step's value, true, but the false return makes
            // the flag meaningless then.
            bSystem = b;
            return ( assembly != null );
        }
    }
}
