using System;
using System.Reflection.Emit;

namespace Dorlalix.Fore.CodeGen.Util
{
    /// <summary>
    /// Area que gere la utilizacion de una local builder que se utiliza para intercambar valores
    /// </summary>
    internal class TmpArray: IDisposable
    {
        /// <summary>
        /// Slot number from GetTmpArray; Dispose hands it back so the same temporary local can be
        /// lent again.
        /// </summary>
        private LocalBuilder array;
        private CodeVisitor visitor;
        private int num;

        public LocalBuilder Array { get { return this.array; } }

        public TmpArray( CodeVisitor visitor )
        {
            this.visitor = visitor;
            this.array = visitor.GetTmpArray( out this.num );
        }
        
        public void Dispose()
        {
            // Only releases the slot; the LocalBuilder stays declared, so the Array property must
            // not be used after Dispose.
            this.visitor.ReleaseTmpArray( this.num );
        }
    }
}
