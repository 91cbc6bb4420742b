/*
 * Describes a property or indexer. It holds the value type, the index parameters, the get and set
 * accessor bodies as parsed, the get and set MethodDecls and PropertyBuilder used for emission,
 * and read-only and write-only flags. GetIndexersTypes turns the index parameters into a Type
 * array.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class PropertyDecl : MemberDecl
	{
		TypeDescriptor declaringType;
		TypeDescriptor retType;
		/// <summary>
		/// Each entry is one index parameter; the list is empty when there are none.
		/// </summary>
		IList<VarDecl> indexers = new List<VarDecl>();
		PropertyBuilder propertyBuilder;
		MethodDecl getMethod, setMethod;
		/// <summary>
		/// The Accessor subtype records how each accessor was written; both are null until set.
		/// </summary>
		Accessor getBody, setBody;
		bool isReadOnly, isWriteOnly;

		/// <summary>
		/// Declaring type (in which class is method located)
		/// </summary>
		public TypeDescriptor DeclaringType
		{
			get { return this.declaringType; }
			set { this.declaringType = value; }
		}

		public override void AcceptVisitor(IAstVisitor visitor)
		{
			if( visitor == null )
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		public MethodDecl GetMethod	
		{
			get { return this.getMethod; }
			set { this.getMethod = value; }
		}

		public MethodDecl SetMethod
		{
			get { return this.setMethod; }
			set { this.setMethod = value; }
		}

		public PropertyBuilder PropertyBuilder
		{
			get { return this.propertyBuilder; }
			set { this.propertyBuilder = value; }
		}

		public TypeDescriptor RetType
		{
			get { return this.retType; }
			set { this.retType = value; }
		}

		public IList<VarDecl> Indexers
		{
			get { return this.indexers; }
			set { this.indexers = value; }
		}

		/// <summary>
		/// Types of all indexers
		/// </summary>
		/// <returns></returns>
		public Type[] GetIndexersTypes()
		{
			// With no indexers, it returns a new zero-length array, never null.
			if( this.Indexers.Count > 0 )
			{
				// One slot per indexer in order, so each position matches Indexers.
				Type[] types = new Type[this.Indexers.Count];
				for(int i = 0; i < this.Indexers.Count; i++)
				{
					switch(this.Indexers[i].VarType.DescriptorType)
					{
						// Unresolved or Undefined types leave their slot null, and so does any
						// DescriptorType not listed, since the switch has no default. For example,
						// a System type followed by an Unresolved one gives an array of length 2
						// with a null second slot.
						case DescriptorType.Unresolved:
						case DescriptorType.Undefined:
							continue;
						case DescriptorType.System :
							types[i] = this.Indexers[i].VarType.ClrType;
							continue;
						// Types declared in this program are read through ForeType.TypeOrTB, which
						// can hold a type builder rather than a finished type.
						case DescriptorType.Internal :
							types[i] = this.Indexers[i].VarType.ForeType.TypeOrTB;
							continue;
					}
					
				}
				return types;
			}
			return new Type[0];
		}

		public Accessor GetBody
		{
			get { return this.getBody; }
			set { this.getBody = value; }
		}

		public Accessor SetBody
		{
			get { return this.setBody; }
			set { this.setBody = value; }
		}

		public bool IsReadOnly
		{
			get { return this.isReadOnly; }
			set { this.isReadOnly = value; }
		}
		public bool IsWriteOnly
		{
			get { return this.isWriteOnly; }
			set { this.isWriteOnly = value; }
		}
	}


}
