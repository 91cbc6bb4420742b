/*
 * Holds the break and continue labels emitted for one loop, with a Next link that lets frames be
 * chained, for example from an inner loop to an enclosing one.
 */
using System.Reflection.Emit;

namespace Dorlalix.Fore.CodeGen.Util
{
    public class LoopFrame
    {
        private Label lblBreak;
        private Label lblContinue;

        public LoopFrame(Label lblBreak, Label lblContinue)
        {
            this.lblBreak = lblBreak;
            this.lblContinue = lblContinue;
        }

        public Label BreakLabel 
        {
            get { return lblBreak; }
        }

        public Label ContinueLabel
        {
            get { return lblContinue; }
        }

        /// <summary>
        /// Null until something links this frame to another.
        /// </summary>
        private LoopFrame next;

        public LoopFrame Next
        {
            get { return next; }
            set { next = value; }
        }
    }
}
