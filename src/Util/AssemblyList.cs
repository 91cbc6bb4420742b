using System.Collections.Generic;
using System.Reflection;

namespace Dorlalix.Fore.Util
{
    /// <summary>
    /// Provee el control de ensambaldos en la lista.
    /// Un ensamblado no puede estar duplicado y puede pertenecer al espacio de usuario o al espacio de sistema.
    /// </summary>
    public class AssemblyList
    {
        /// <summary>
        /// Maps each assembly to its system flag; the dictionary key is what rules out duplicates.
        /// </summary>
        IDictionary<Assembly,bool> values = new Dictionary<Assembly,bool>();
        
        /// <summary>
        /// Retorna la lista de clave valores, internamente.
        /// </summary>
        private IDictionary<Assembly, bool> GetValues()
        {
            return this.values;
        }

        /// <summary>
        /// Retorna las ensamblados que pertenecen a la zona de usuario enumerados de uno en uno.
        /// </summary>
        public IEnumerable<Assembly> GetAssemblies()
        {
            // Returns every key, system assemblies included, since no filter on the flag is
            // applied here.
            return this.GetValues().Keys;
        }

        /// <summary>
        /// Retorna las ensamblados enumerados con la descripcion binaria,
        /// si pertenece a espacio de sistema o no.
        /// </summary>
        public IEnumerable<KeyValuePair<Assembly,bool>> GetAll()
        {
            return this.GetValues();
        }

        /// <summary>
        /// Indica si está o no el elemento en la lista.
        /// </summary>
        public bool Contains( Assembly key )
        {
            return this.GetValues().ContainsKey( key );
        }

        /// <summary>
        /// Añade el libro a la lista definiendo cual pertenece a espacio de sistema.
        /// </summary>
        public void Add( bool bSystem, Assembly Value )
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so callers must check
            // Contains first, as AssemblyManager.Add does.
            this.GetValues().Add( Value, bSystem );
        }
    }
}
