/*
 * Pairs a display name with an integer value; ToString shows both, so name "Red" with value 3
 * gives "Red = 3".
 */
namespace Mitenia2
{
	/// <summary>
	/// Summary description for ComboBoxItem.
	/// </summary>
	public class ComboBoxItem
	{
        private string name;

        public string Name { get { return this.name; } }

        private int val;

        public int Value { get { return this.val; } }

        public ComboBoxItem(string name, int value)
        {
            this.name = name;
            this.val = value;
        }

        public override string ToString()
        {
            return this.name + " = " + this.val.ToString();
        }
	}
}
