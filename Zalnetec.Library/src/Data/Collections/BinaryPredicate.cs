namespace Zalnetec.Library.Data.Collections
{

    /// <summary>
    /// Defines a predicate function delegate that takes the two items inputs, and returns a boolean.
    /// </summary>
    /// <typeparam name="T">The type of items that this predicates accepts as inputs.</typeparam>
    public delegate bool BinaryPredicate<T>(T item1, T item2);

    #region DuplicatePolicy

    /// <summary>
    /// How should duplicates be handled in the BinarySearchTree?
    /// </summary>
    internal enum DuplicatePolicy
    {
        /// <summary>
        /// Insert the new item to the right of the first item in the tree that is considered equal by the user comparison function.
        /// </summary>
        /// <remarks>
        /// Use this policy if you want to be able to retrieve the items in the order they are added using an inorder traversal, and flexibllity
        /// in deleting any given item is not important.
        /// </remarks>
        InsertFirst,

        /// <summary>
        /// Insert the new item to the right of the last item in the tree that is considered equal by the user comparison function.
        /// </summary>
        /// <remarks>
        /// Use this policy if you want to be able to retrieve the items in the order they are added using an inorder traversal, and flexibllity
        /// in deleting any given item is not important.
        /// </remarks>
        InsertLast,
        /// <summary>
        /// Replace the value for the first item found that compares equal for the given input to Add.
        /// </summary>
        /// <remarks>
        /// Use this policy if you want to enforce only one unique item in the tree for one or more comparand member values.
        /// </remarks>
        ReplaceFirst,

        /// <summary>
        /// Replace the value for the last item found that compares equal for the given input to Add.
        /// </summary>
        /// <remarks>
        /// Use this policy if you want to enforce only one unique item in the tree for one or more comparand member values.
        /// </remarks>
        ReplaceLast,

        /// <summary>
        /// If two items compare equal per the user supplied comparison function, do not modify the tree.
        /// </summary>
        /// <remarks>
        /// Use this policy if you want to enforce only one unique item in the tree for one or more comparand member values.
        /// </remarks>
        DoNothing,
    }

    #endregion

}
