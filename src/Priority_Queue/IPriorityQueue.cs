using System;
using System.Collections.Generic;

namespace Priority_Queue
{
    /// <summary>
    /// Represents a priority queue with access to nodes in the queue.
    /// </summary>
    /// <typeparam name="T">The type to enqueue.</typeparam>
    public interface IPriorityQueue<T> : IEnumerable<T>
    {
        /// <summary>
        /// Gets the first node of this <see cref="IPriorityQueue{T}"/>. This is the top priority node.
        /// </summary>
        T First { get; }

        /// <summary>
        /// Gets the number of nodes in this <see cref="IPriorityQueue{T}"/>.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Enqueues a node to the priority queue.  Lower values are placed in front. Ties are broken by first-in-first-out.
        /// See implementing class for details.
        /// This should be an O(log n) operation, where n is the number of nodes in the priority queue.
        /// </summary>
        /// <param name="node">The node to insert into the priority queue.</param>
        /// <param name="priority">The priority of the node to insert into the priority queue.</param>
        /// <exception cref="ArgumentNullException">If node is null (default(T) if T is a value type).</exception>
        /// <exception cref="ArgumentException">
        /// If the node is already enqueued or if (node.Queue != null) for implementing class.
        /// </exception>
        /// <exception cref="InvalidOperationException">If queue is frozen (if applicable for implementing class).</exception>
        void Enqueue(T node, double priority);

        /// <summary>
        /// Removes the head of the queue (node with minimum priority; ties are broken by order of insertion), and returns it.
        /// This should be an O(log n) operation, where n is the number of nodes in the priority queue.
        /// </summary>
        /// <returns>The head of the priority queue.</returns>
        /// <exception cref="InvalidOperationException">If queue is empty.</exception>
        /// <exception cref="InvalidOperationException">If queue is frozen (if applicable for implementing class).</exception>
        T Dequeue();

        /// <summary>
        /// Removes every node from the queue.
        /// O(n) (so, don't do this often).
        /// </summary>
        void Clear();

        /// <summary>
        /// Determines whether the priority queue contains a specific node.
        /// This should be an O(1) operation.
        /// </summary>
        /// <param name="node">The node to locate in the priority queue.</param>
        /// <returns>true if node is found in the priority queue; otherwise, false.</returns>
        /// <exception cref="ArgumentNullException">If node is null (default(T) if T is a value type).</exception>
        /// <exception cref="InvalidOperationException">If queue is frozen (if applicable for implementing class).</exception>
        /// <exception cref="InvalidOperationException">If node.Queue != this, for implementing class.</exception>
        bool Contains(T node);

        /// <summary>
        /// Removes a node from the middle of the priority queue.
        /// This should be an O(log n) operation, where n is the number of nodes in the priority queue.
        /// </summary>
        /// <param name="node">The node to remove from the queue.</param>
        /// <exception cref="ArgumentNullException">If node is null (default(T) if T is a value type).</exception>
        /// <exception cref="InvalidOperationException">If queue is frozen (if applicable for implementing class).</exception>
        /// <exception cref="InvalidOperationException">If node.Queue != this, for implementing class.</exception>
        void Remove(T node);

        /// <summary>
        /// Call this method to change the priority of a node.
        /// This should be an O(log n) operation, where n is the number of nodes in the priority queue.
        /// </summary>
        /// <param name="node">The node to update the priority of.</param>
        /// <param name="priority">The node's new priority.</param>
        /// <exception cref="ArgumentNullException">If node is null (default(T) if T is a value type).</exception>
        /// <exception cref="InvalidOperationException">If queue is frozen (if applicable for implementing class).</exception>
        /// <exception cref="InvalidOperationException">If node.Queue != this, for implementing class.</exception>
        void UpdatePriority(T node, double priority);
    }
}
