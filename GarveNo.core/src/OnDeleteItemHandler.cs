using System;
using System.Windows.Forms;

namespace GarveNo.core
{
    /// <summary>
    /// when deleting an item use this delegate
    /// </summary>
    public delegate void OnDeleteItemHandler(string itemName, string source, ref bool deleteItem, DateTime startTime);
}
