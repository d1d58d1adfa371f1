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

        public ComboBoxItem(string n, int v)
        {
            this.name = n;
            this.val = v;
        }

        public override string ToString()
        {
            // Display text is the name followed by the value, e.g. "Red = 2".
            return this.name + " = " + this.val.ToString();
        }
	}
}
