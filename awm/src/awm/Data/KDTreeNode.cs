using zalnetec.awm.Gis;

namespace zalnetec.awm.Data
{
    /// <summary>
    /// Ein Knoten, der im KDtree benutzt wird.
    /// </summary>
    public class KDTreeNode<T>
        where T : PointObject
    {
        /// <summary>
        /// The setters are internal, so only code in this assembly can relink or replace nodes. A
        /// new node starts with both children null.
        /// </summary>
        private T value;
        private KDTreeNode<T> leftChild;
        private KDTreeNode<T> rightChild;

        /// <summary>
        /// Erstellt eine neue instanz vom Typ KDTreeNode.
        /// </summary>
        /// <param name="value">Wert</param>
        public KDTreeNode(T value)
        {
            this.value = value;
        }

        /// <summary>
        /// Wert
        /// </summary>
        public T Value
        {
            get { return value; }
            internal set { this.value = value; }
        }

        /// <summary>
        /// Linkes Kind
        /// </summary>
        public KDTreeNode<T> LeftChild
        {
            get { return leftChild; }
            internal set { leftChild = value; }
        }

        /// <summary>
        /// Rechtes Kind
        /// </summary>
        public KDTreeNode<T> RightChild
        {
            get { return rightChild; }
            internal set { rightChild = value; }
        }
    }
}
