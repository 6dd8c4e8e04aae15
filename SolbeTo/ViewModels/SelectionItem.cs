/*
 * Selectable entry whose ToString returns Text, so controls that display items through ToString
 * show that text.
 */
using System.Collections.Generic;

namespace SolbeTo.ViewModels
{
    public class SelectionItem
    {
        public string Identifier { get; set; }
        public string Text { get; set; }
        public List<int> Collections { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
