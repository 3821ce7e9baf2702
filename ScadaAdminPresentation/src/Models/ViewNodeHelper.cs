/*
 * Extension methods for walking ViewNode trees: depth-first pre-order enumeration from one node or
 * from a list of roots, and walks up the Parent chain. Each is a lazy iterator, so the tree is
 * read during enumeration and not when the method is called.
 */
namespace ScadaAdminPresentation.Models
{
    public static class ViewNodeHelper
    {
        public static IEnumerable<ViewNode> TraverseTree(this ViewNode? node)
        {
            if (node == null) yield break; // 处理空节点

            yield return node;
            foreach (var child in node.Children)
            {
                // Each level adds a nested iterator, so the recursion is as deep as the tree.
                foreach (var descendant in child.TraverseTree())
                    yield return descendant;
            }
        }

        public static IEnumerable<ViewNode> TraverseTree(this IEnumerable<ViewNode> viewsItems)
        {
            foreach (var item in viewsItems)
            {
                yield return item;
                foreach (var descendant in item.Children.TraverseTree())
                    yield return descendant;
            }
        }

        /// <summary>
        /// Yields the nearest parent first and ends at the root; the node itself is not included.
        /// </summary>
        public static IEnumerable<ViewNode> GetAncestors(this ViewNode node)
        {
            ViewNode? currentNode = node.Parent;
            while (currentNode != null)
            {
                yield return currentNode;
                currentNode = currentNode.Parent;
            }
        }

        /// <summary>
        /// Returns true when targetNode appears in node's own Parent chain; node itself is never
        /// compared with targetNode.
        /// </summary>
        public static bool IsAncestorOf(this ViewNode node, ViewNode targetNode)
        {
            var current = node.Parent;
            while (current != null)
            {
                if (current == targetNode)
                    return true;
                current = current.Parent;
            }
            return false;
        }


    }
}
