/*
 * Builds a chain of vSphere TraversalSpec steps for property collection. StartFrom makes the first
 * step, and Specification always returns that root. ProlongTo attaches a new step below the
 * current tail and makes it the new tail. CreateFork attaches whole other paths below the tail
 * without moving it. A recursive step names itself and lists itself in its own selectSet, so the
 * collector repeats the same path through nested objects.
 */
using System;
using System.Collections.Generic;
using Daldario.Viis.Hypervisors.VmWare.Extensions;
using VimApi;

namespace Daldario.Viis.Hypervisors.VmWare
{
    public class TraversePath
    {
        private TraversePath(VmWareObjectType propertyOwnerType, string propertyName, bool isRecursive)
        {
            Specification = CreateTraversalSpecification(propertyOwnerType, propertyName, isRecursive);
            _finalTraverseSpecification = Specification;
        }

        public static TraversePath StartFrom(VmWareObjectType propertyOwnerType, string propertyName, bool isRecursive = false)
        {
            return new TraversePath(propertyOwnerType, propertyName, isRecursive);
        }

        /// <summary>
        /// withWaitUpdateOption is passed on as the isRecursive flag, so true makes the appended
        /// step recursive.
        /// </summary>
        public TraversePath ProlongTo(VmWareObjectType propertyOwnerType, string propertyName, bool withWaitUpdateOption = false)
        {
            var traversePathToAppend = new TraversePath(propertyOwnerType, propertyName, withWaitUpdateOption);
            var newSpecificationToAppend = traversePathToAppend.Specification;
            _finalTraverseSpecification.AppendSelectionSpecification(newSpecificationToAppend);
            _finalTraverseSpecification = newSpecificationToAppend;
            return this;
        }

        /// <summary>
        /// The fork tails are not tracked, so a later ProlongTo continues from this path's own
        /// tail.
        /// </summary>
        public TraversePath CreateFork(params TraversePath[] traversePaths)
        {
            foreach (var traversePath in traversePaths)
            {
                _finalTraverseSpecification.AppendSelectionSpecification(traversePath.Specification);
            }

            return this;
        }

        public TraversalSpec Specification { get; }

        private TraversalSpec _finalTraverseSpecification;

        private static TraversalSpec CreateTraversalSpecification(VmWareObjectType propertyOwnerType, string propertyName, bool isRecursive)
        {
            var traversalSpecification = new TraversalSpec
            {
                type = propertyOwnerType.ToString(),
                path = propertyName,
                skip = true
            };

            if (!isRecursive)
            {
                return traversalSpecification;
            }

            return ProposeRecursiveSelectionSetFor(traversalSpecification);
        }

        private static TraversalSpec ProposeRecursiveSelectionSetFor(TraversalSpec traversalSpecification)
        {
            // A fresh GUID keeps names distinct across recursive steps built into one chain, so
            // each selectSet points back at its own step.
            var selectionDeclaredName = Guid.NewGuid().ToString();
            traversalSpecification.name = selectionDeclaredName;
            traversalSpecification.selectSet = new[] { new SelectionSpec { name = selectionDeclaredName } };
            return traversalSpecification;
        }
    }
}
