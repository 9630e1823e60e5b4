/*
 * Compares two tree nodes by their Text using culture-sensitive string.Compare, for sorting
 * TreeNode collections.
 */
using System.Collections;
using System.Windows.Forms;

namespace EasyLink
{
    public class NodeSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            TreeNode tx = x as TreeNode;
            TreeNode ty = y as TreeNode;

            return string.Compare(tx.Text, ty.Text);
        }
    }
}
