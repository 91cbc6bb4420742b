using System;
using System.Globalization;
using System.Collections.Generic;
using Dorlalix.Fore.CodeGen;
using Dorlalix.Fore.CodeGen.Util;
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Semantic
{
	public class SymbolTable
	{
        /// <summary>
        /// Tablas parciales que con referencias a variables pueden ser puestas.
        /// </summary>
        private IList<SymbolTable> parentTables = new List<SymbolTable>();

        /// <summary>
        /// Tabla raiz en la que se concentran las referencias de clases.
        /// </summary>
        private SymbolTable global;

        /// <summary>
        /// Tablas que añaden un nivel de complejidad a las locales en la forma:
        /// 
        /// Parent
        /// {
        ///     Local
        /// }
        /// </summary>
        private IList<SymbolTable> partialTables = new List<SymbolTable>();

        /// <summary>
        /// Contiene objetos que implementan la interfaz IDescriptor.
        /// </summary>
        private IDictionary<string, RepresentationItem> representations = new Dictionary<string, RepresentationItem>(StringComparer.InvariantCultureIgnoreCase);

        public SymbolTable()
        {
        }

        /// <summary>
        /// Representa la tabla del punto actual.
        /// </summary>
        public SymbolTable Parent
        {
            get
            {
                // The most recently added parent counts as the current one; earlier parents remain
                // in the list for lookups.
                return parentTables.Count > 0 ? parentTables[ parentTables.Count - 1 ] : null;
            }
            set
            {
                // Setting null is ignored and a parent is never removed, so assignment only
                // appends.
                if ( value != null )
                    parentTables.Add( value );
            }
        }

        /// <summary>
        /// Contiene objetos que implementan la interfaz IDescriptor.
        /// </summary>
        public IDictionary<string, RepresentationItem> Representations
        {
            get
            {
                return representations;
            }
            set
            {
                representations = value;
            }
        }

        /// <summary>
        /// Tabla raiz en la que se concentran las referencias de clases.
        /// </summary>
        public SymbolTable Global
        {
            get
            {
                return global;
            }
            set
            {
                global = value;
            }
        }

        /// <summary>
        /// Tablas que añaden un nivel de complejidad a las locales en la forma:
        /// 
        /// Parent
        /// {
        ///     Local
        /// }
        /// </summary>
        public IList<SymbolTable> PartialTables
        {
            get
            {
                return partialTables;
            }
            set
            {
                partialTables = value;
            }
        }

        public void AddSymbol(string name, Descriptor type)
        {
            IdentifierItem dr = new IdentifierItem( name, type.Location, type );
            
            // The dictionary ignores case, so names differing only in case share one entry and
            // become overloads.
            if ( !representations.ContainsKey( name ) )
            {
                representations[name] = new RepresentationItem(name, 
                    new IdentifierItem[]{dr} );
            }
            else
            {
                representations[name].Identifiers.Add( dr );
            }
        }

        /// <returns>De vuelta los objetos Descriptor de Ast.</returns>
        public IList<IdentifierItem> LookUp(string name)
        {
            return LookUp( name, false );
        }

        /// <summary>
        /// Busca el nombre en la tabla actual y pasea por sus padres.
        /// A parte, examina el nivel global si lo hubiera.
        /// </summary>
        /// <param name="seeBase">
        /// Identifica si este símbolo es visto desde el ámbito base o por el contrario
        /// es visto desde el ámbito derivado.
        /// </param>
        /// <param name="nowMethod">
        /// Se ha encontrado el método (lo que implica que una modificación futura será estática)
        /// </param>
        public IList<IdentifierItem> LookUp( string name, ref bool seeBase, bool nowMethod )
        {
            return LookUp( name, false, ref seeBase, nowMethod );
        }

        /// <summary>
        /// Busca actual y atraviesa los parents buscando la representación,
        /// adimás si es que existe examina aparte la global.
        /// </summary>
        public IList<IdentifierItem> LookUp( string name, bool lookInCurrent )
        {
            bool noused = false;
            return LookUp( name, lookInCurrent, ref noused, false );
        }

        /// <summary>
        /// Devuelve la lista de identificadores disponibles en esta tabla.
        /// </summary>
        public IList<IdentifierItem> ReturnAll()
        {
            List<IdentifierItem> localList = new List<IdentifierItem>();
            foreach (RepresentationItem item in representations.Values)
                localList.AddRange( item.Identifiers );
            return localList;
        }

        /// <summary>
        /// Lookup sobre padres en cadena.
        /// </summary>
        private IList<IdentifierItem> LookUpByParents( string name, ref bool seeBase, bool nowMethod )
        {
            IList<IdentifierItem> res = new List<IdentifierItem>();
            RepresentationItem tmp;
            
            // The list returned is the live Identifiers list, so the AddRange below is never
            // reached with it in this branch.
            if ( representations.TryGetValue( name, out tmp ) )
            {
                res = tmp.Identifiers;
            }
            
            if ( !representations.ContainsKey( name ) )
            {
                // The flag change only affects the recursive calls; seeBase is set true the first
                // time a level misses the name, unless nowMethod consumed that step.
                if ( nowMethod )
                    nowMethod = false;
                else seeBase = true;

                foreach ( SymbolTable parent in this.parentTables )
                    ( ( List<IdentifierItem> )res ).AddRange( parent.LookUpByParents( name, ref seeBase, nowMethod ) );
            }

            return res;
        }

        /// <param name="name">Nombre del simbolo</param>
        /// <param name="lookInCurrent">Indica si se quiere buscar en la tabla actual, true, o se quiere buscar en todas las tablas padres de esta, false.</param>
        /// <param name="seeBase">Variable de salida si existe base.</param>
        /// <param name="nowMethod">Indica si se está ya ubicado en el método, lo que significa que está llamando al padre exclusivamente.</param>
        public IList<IdentifierItem> LookUp(string name, bool lookInCurrent, ref bool seeBase, bool nowMethod)
        {
            return LookUp( name, lookInCurrent, ref seeBase, nowMethod, false );
        }

        /// <param name="name">Nombre del simbolo</param>
        /// <param name="lookInCurrent">Indica si se quiere buscar en la tabla actual, true, o se quiere buscar en todas las tablas padres de esta, false.</param>
        /// <param name="seeBase">Variable de salida si existe base.</param>
        /// <param name="nowMethod">Indica si se está ya ubicado en el método, lo que significa que está llamando al padre exclusivamente.</param>
        /// <param name="StopOnFirst">Indica si lo que quiere es conseguir que se devuelva lo primero que encuentra dentro de la búsqueda.</param>
        public IList<IdentifierItem> LookUp(string name, bool lookInCurrent, 
            ref bool seeBase, bool nowMethod, bool StopOnFirst)
        {
            IList<IdentifierItem> list = new List<IdentifierItem>();
            RepresentationItem tmp;

            // A copy of the table's own list is taken, so later AddRange calls leave the stored
            // representation untouched.
            if( representations.TryGetValue( name, out tmp ) )
            {
                // Si el objeto ha sido encontrado en el tabla actual se devuelve en 
                // resultado su representación.
                list = new List<IdentifierItem>( tmp.Identifiers );
            }
            // Si no ha sido hallado se intenta buscar en los niveles superiores.
            // Ponderamos que la búsqueda se inició en forma iterativa.
            else if( !lookInCurrent && !representations.ContainsKey(name) ) 
            {
                if ( nowMethod )
                    nowMethod = false;
                else seeBase = true;

                foreach (SymbolTable parent in this.parentTables)
                {
                    ( ( List<IdentifierItem> )list ).AddRange( parent.LookUpByParents( name, ref seeBase, nowMethod ) );
                }
            }

            // StopOnFirst only skips the global search; local and parent results are still
            // gathered in full.
            if ( !( StopOnFirst && list.Count > 0 ) )
            {
                if ( !lookInCurrent && global != null )
                {
                    bool noused = false;
                    ( ( List<IdentifierItem> )list ).AddRange( global.LookUpByParents( name, ref noused, false ) );
                }
            }

            // Eliminamos iguales repetidos.
            IList<IdentifierItem> res = new List<IdentifierItem>();
            bool bAdd;
            foreach ( IdentifierItem ritem in list )
            {
                // Buscamos existencia:
                bAdd = false;
                // Reference comparison, unless IdentifierItem overloads ==; the quadratic scan
                // keeps first occurrence order.
                foreach ( IdentifierItem ritemx in res )
                {
                    if ( ritemx == ritem )
                        bAdd = true;
                }

                if ( !bAdd )
                    res.Add( ritem );
            }
            list = res;

            // Retiramos descriptores de error:
            IList<IdentifierItem> resx = new List<IdentifierItem>(); 
            // Error descriptors are dropped last, so a name holding only error entries comes back
            // as an empty list.
            foreach ( IdentifierItem item in list )
                if ( !item.Type.IsErrorNode )
                    resx.Add( item );

            list = resx;

            return list;
        }

        /// <summary>
        /// Función empleada para separar la media de los sistemas de idenficación
        /// para métodos sobrecargados. La idea es que el método que se busque sea el
        /// que tenga los parámetros que coincida más con los especificados de others,
        /// para ello se busca cada uno de los parámetros de cada uno de ellos y en
        /// el caso de que uno no puede decidirse por un tipo entonces se añade
        /// el otro y al final cuando se halla terminado se pondera aquel con un caso lógicamente
        /// mayor para determinar al método.
        /// </summary>
        private static IdentifierItem BestOverloadedMethod( MethodDescriptor from, 
            IdentifierItem firstItem, IdentifierItem secondItem )
        {
            TypeDescriptor first, second;
            int lfirst = 0, lsecond = 0;
            int cnt = 0;
            
            foreach ( TypeDescriptor expected in from.ParamTypes )
            {
                // Parameter types are read by position from each candidate's representation; fewer
                // identifiers than from.ParamTypes throws ArgumentOutOfRangeException.
                first = firstItem.Representation.Identifiers[ cnt ].Type as TypeDescriptor;
                if ( first == null )
                    throw new ArgumentNullException( "firstItem" );

                second = secondItem.Representation.Identifiers[ cnt ].Type as TypeDescriptor;
                if ( second == null )
                    throw new ArgumentNullException( "secondItem" );

                // Each argument scores one point for whichever candidate casts better; ties go to
                // the second.
                if ( CastUtil.BetterCast( expected, first, second ) == first )
                    lfirst++;
                else
                    lsecond++;

                cnt++;
            }

            // A split vote, with each candidate winning some argument, is ambiguous and returns
            // null.
            if ( lfirst > 0 && lsecond > 0 )
                return null;

            // Example: three arguments won 2 to 1 by the first returns null above; 3 to 0 returns
            // the first. With no parameters both counts are 0 and the second wins.
            return lsecond >= lfirst ? secondItem : firstItem;
        }

        /// <summary>
        /// Devuelve la lista de identificadores que sean funciones de la lista de símbolos.
        /// </summary>
        /// <param name="idents">La lista de símbolos.</param>
        private static IList<IdentifierItem> GetMethods( IList<IdentifierItem> idents )
        {
            IList<IdentifierItem> res = new List<IdentifierItem>();
            foreach ( IdentifierItem item in idents )
            {
                if ( item.Type is MethodDescriptor )
                    res.Add( item );
            }

            // Null, not an empty list, signals that no method shares the name.
            return res.Count == 0 ? null : res;
        }

        /// <summary>
        /// Retorna una colección con los objetos locales que se hallan por encima
        /// de la tabla especificada. El punto del cálculo es desde el punto en al que se está
        /// situado. Atención si globales (presentaciones) no se exploran.
        /// </summary>
        public IList<IdentifierItem> GetLocals()
        {
            List<IdentifierItem> All = new List<IdentifierItem>();
            SymbolTable me = this;
            int cnt = 0;
            while ( me != null )
            {
                foreach ( RepresentationItem rep in me.representations.Values )
                {
                    All.AddRange( rep.Identifiers );
                }

                // The walk follows the current parent of each level up the chain.
                if ( me.Parent != null )
                {
                    me = me.Parent;
                    cnt++;
                }
                else
                    me = null;
            }

            IList<IdentifierItem> realRes = new List<IdentifierItem>();
            foreach ( IdentifierItem var in All )
                if ( ( var.Type is LocalDescriptor ) || ( var.Type is ParamDescriptor ) )
                    realRes.Add( var );
            // Only locals and parameters are kept; null when none are found.
            return realRes.Count == 0 ? null : realRes;
        }

        /// <summary>
        /// Retrieves the type and method that correspond according to name and arguments given 
        /// </summary>
        public MethodDescriptor LookUpMethod( string name, TypeDescriptor[] types )
        {
            IList<IdentifierItem> rep;
            IdentifierItem best;
            RepresentationItem tmp;

            MethodDescriptor result = null;
            
            if ( representations.TryGetValue( name, out tmp ) )
            {
                rep = tmp.Identifiers;
                rep = GetMethods( rep );
                if ( rep != null )
                {
                    if ( rep.Count > 1 )
                    {
                        best = rep[ 0 ];
                        // Candidates are folded pairwise; an ambiguous pair stops the fold and
                        // leaves result null.
                        for ( int i = 1; i < rep.Count; i ++ )
                        {
                            best = BestOverloadedMethod( new MethodDescriptor( name, types ), best, rep[ i ] );
                            if ( best == null )
                                break;
                        }

                        if ( best != null && best.Type.IsErrorNode )
                            result = null;

                        result = best != null ? (MethodDescriptor)best.Type : null;
                    }
                    else
                        if ( rep[ 0 ].Type.Equals( new MethodDescriptor( name, types ) ) )
                    {
                        if ( rep[0].Type.IsErrorNode )
                            result = null;
                        
                        result = (MethodDescriptor)rep[ 0 ].Type;
                    }
                }
            }
            
            if ( result == null )
            {
                // Parents are searched in insertion order and the first hit wins.
                foreach (SymbolTable parent in this.parentTables)
                {
                    result = parent.LookUpMethod(name, types);
                    if(result != null)
                        break;
                }
            }

            // Global is consulted only when neither this table nor any parent resolved the name.
            if ( result == null && global != null )
                result = global.LookUpMethod( name, types );

            return result;
        }

        /// <summary>
        /// Retrieves the constructor that corresponds according to name and arguments given 
        /// </summary>
        public ConstructorDescriptor LookUpConstructor( string name, TypeDescriptor[] types )
        {
            IList<IdentifierItem> rep;
            RepresentationItem tmp; 
        
            // Constructors are matched only in this table; parents and global are never searched.
            if ( representations.TryGetValue( name, out tmp ) )
            {
                rep = tmp.Identifiers;
                foreach (IdentifierItem item in rep)
                {
                    if( item.Type.Equals( new ConstructorDescriptor( name, types ) ) )
                    {
                        // A matching error descriptor gives null rather than falling through to
                        // another entry.
                        if ( item.Type.IsErrorNode )
                            return null;
                        else
                            return (ConstructorDescriptor)item.Type;
                    }
                }
            }

            return null;
        }

        /// <param name="function">El método a buscar</param>
        /// <param name="attribs">Los modificadores</param>
        /// <param name="seeInParent">Indica si se busca en los padres la definición o no</param>
        public MethodDescriptor LookUp(MethodDescriptor function, Modifers attribs, bool seeInParent)
        {
            IList<IdentifierItem> rep;
            string nm = function.Name.ToString();
            MethodDescriptor result = null;

            // System members are looked up by their upper-case name in invariant culture.
            if ( function.IsSystem )
                nm = nm.ToUpper( CultureInfo.InvariantCulture );

            RepresentationItem tmp;

            if ( representations.TryGetValue( nm, out tmp ) )
            {
                rep = tmp.Identifiers;
                // Each entry overwrites result, so the last entry decides; a non-method entry
                // yields a placeholder descriptor, not null.
                foreach (IdentifierItem item in rep)
                {
                    if ( item.Type.IsErrorNode )
                        result = null;
                    else if ( item.Type is MethodDescriptor )
                    {
                        if ( item.Type.Equals( function )
                            && SemanticVisitor.CheckFlags(
                            ( item.Type as MethodDescriptor ).Attributes, attribs ) )
                            result = (MethodDescriptor) item.Type;
                    }
                    else
                        result = new MethodDescriptor( new MethodDecl() );
                }
            }

            if ( result == null )
            {
                if ( seeInParent )
                    foreach ( SymbolTable parent in this.parentTables )
                    {
                        result = parent.LookUp( function, attribs, true );
                        if ( result != null )
                            break;
                    }
            }

            if ( result == null && global != null )
            {
                if ( seeInParent )
                {
                    // Global is only searched with seeInParent, and its result is checked against
                    // the modifiers afterward.
                    result = global.LookUp( function, true );
                    if ( result != null
                        && !SemanticVisitor.CheckFlags( result.Attributes, attribs ) )
                        result = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Same as above but now using only Atrributes::none
        /// </summary>
        public MethodDescriptor LookUp(MethodDescriptor function, bool seeInParent)
        {
            return LookUp( function, Modifers.None, seeInParent );
        }

        public ConstructorDescriptor LookUp(ConstructorDescriptor constructor)
        {
            IList<IdentifierItem> rep;
            RepresentationItem tmp; 

            // Concatenation converts Name to a string and gives an empty key when Name is null.
            if ( representations.TryGetValue( "" + constructor.Name, out tmp ) )
            {
                rep = tmp.Identifiers;
            
                foreach (IdentifierItem item in rep)
                {
                    // The first error or non-constructor entry ends the search, even if a later
                    // entry would match.
                    if ( item.Type.IsErrorNode )
                        return null;
                    if ( item.Type is ConstructorDescriptor )
                    {
                        if ( item.Type.Equals( constructor ) )
                            return (ConstructorDescriptor) item.Type;
                    }
                    else
                        return new ConstructorDescriptor( new ConstructorDecl() );
                }
            }
            return null;
        }

        public PropertyDescriptor LookUp( PropertyDescriptor property, Modifers attribs, bool seeInParent )
        {
            IList<IdentifierItem> rep;
            string nm = property.Name.ToString();
            PropertyDescriptor result = null;

            if ( property.IsSystem )
                nm = nm.ToUpper( CultureInfo.InvariantCulture );

            RepresentationItem tmp;
            
            if ( representations.TryGetValue( nm, out tmp ) )
            {
                rep = tmp.Identifiers;
                foreach ( IdentifierItem item in rep )
                {
                    // An error entry does not stop the loop; the following branch still replaces
                    // result.
                    if ( item.Type.IsErrorNode )
                        result = null;

                    if ( item.Type is PropertyDescriptor )
                    {
                        if ( item.Type.Equals( property )
                            && SemanticVisitor.CheckFlags(
                            ( item.Type as PropertyDescriptor ).Attributes, attribs ) )
                            result = item.Type as PropertyDescriptor;
                    }
                    else
                        result = new PropertyDescriptor( new PropertyDecl() );
                }
            }

            if ( result == null )
            {
                if ( seeInParent )
                    foreach ( SymbolTable parent in this.parentTables )
                    {
                        result = parent.LookUp( property, attribs, true );
                        if ( result != null )
                            break;
                    }
            }

            return result;
        }

        /// <summary>
        /// Same as above but now using only Atrributes::none and also we avoid looking
        /// in the parent since Constructors are not inherited.
        /// </summary>
        public PropertyDescriptor LookUp(PropertyDescriptor property, bool seeInParent)
        {
            return LookUp( property, Modifers.None, seeInParent );
        }

        /// <summary>
        /// The same as above but now only using the name of the property.
        /// Notese que la composicion completa cual es la propiedad tendria
        /// que usar la utilidad de cambio.
        /// </summary>
        public PropertyDescriptor LookUp(PropertyDescriptor property)
        {
            return LookUp(property, false);
        }
	}
}
