/*
 * Holds one completion entry whose name, tooltip and image index come from the constructor, while
 * Method stays null until assigned separately.
 */
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.Intellisense
{
	public class IntellisenseDataItem
	{
		public string Name;
		public string ToolTip;
		public int ImgIdx;

		public MethodDescriptor Method;

		public IntellisenseDataItem(string Name,  string ToolTip,  int ImgIdx)
		{
			this.Name = Name;
			this.ToolTip = ToolTip;
			this.ImgIdx = ImgIdx;
		}
	}
}
