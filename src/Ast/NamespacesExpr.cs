/*
 * Builds a dotted name one part at a time and keeps a source location for each part, in a list
 * parallel to the name's parts. ToString returns the LongName's text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class NamespacesExpr: Expr
	{
		IList<FileRange> m_locations = 
			new List<FileRange>();

		LongName name;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}


		/// <summary>
		/// Constructor
		/// </summary>
		public NamespacesExpr() : base()
		{
			name = new LongName();
		}

		public NamespacesExpr(string id) : this()
		{
			Add( id );
		}


		public void Add(string id)
		{
			// A part added without a location gets a default FileRange, which keeps both lists the
			// same length.
			Add( id, new FileRange() );
		}


		public void Add(string id, FileRange loc)
		{
			// Appending to both lists together keeps entry i of Locations matching part i of the
			// name.
			name.Names.Add(id);
			m_locations.Add(loc);
		}

		public override string ToString()
		{
			return name.ToString();
		}

		public LongName Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary> Location </summary>
		public IList<FileRange> Locations
		{
			get { return m_locations; }
			set { m_locations = value; }
		}
	}
}
