/*
 * Splits an Aspose.Words field, given its FieldStart, into code nodes, separator, result nodes and
 * end, and can delete those pieces or find their nearest shared ancestor. The constructor walks
 * the document in pre-order once per segment, each walk starting just after the previous boundary.
 * The node sequences are cached as arrays, so later removal does not re-walk a tree that is being
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Words;
using Aspose.Words.Fields;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer
{
	/// <summary>
	/// Information about a field including its field-start, field-separator and field-end
	/// </summary>
	internal class FieldInfo : IFieldInfo
	{
		public string FieldCode { get; private set; }

		public string FieldResult { get; private set; }

		public FieldStart Start { get; private set; }

		public IEnumerable<Node> FieldCodeNodes { get; private set; }

		public FieldSeparator Separator { get; private set; }

		public IEnumerable<Node> FieldResultNodes { get; private set; }

		public FieldEnd End { get; private set; }

		public FieldInfo(FieldStart fieldStart)
		{
			this.Start = fieldStart;
			this.FieldCodeNodes = this.NextPreOrderNodes(this.Start).TakeWhile(node => !(node is FieldSeparator)).ToArray();
			this.FieldCode = String.Concat(this.FieldCodeNodes.Select(node => node.Range.Text).ToArray());
			// If the separator directly follows the start, the code is empty and the search
			// resumes from the start itself; otherwise the separator is the node right after the
			// last code node.
			var startOrLastFieldCodeNode = this.FieldCodeNodes.LastOrDefault() ?? this.Start;
			this.Separator = (FieldSeparator)this.NextPreOrderNodes(startOrLastFieldCodeNode).First();
			this.FieldResultNodes = this.NextPreOrderNodes(this.Separator).TakeWhile(node => !(node is FieldEnd)).ToArray();
			this.FieldResult = String.Concat(this.FieldResultNodes.Select(node => node.Range.Text).ToArray());
			var separatorOrLastFieldResultNode = this.FieldResultNodes.LastOrDefault() ?? this.Separator;
			this.End = (FieldEnd)this.NextPreOrderNodes(separatorOrLastFieldResultNode).First();
		}

		public void Remove(bool withContent)
		{
			// The boundaries and code nodes are always removed. Result nodes go only when
			// withContent is true, so false keeps the displayed text as plain content.
			this.Start.Remove();
			foreach (var node in this.FieldCodeNodes)
			{
				node.Remove();
			}
			this.Separator.Remove();
			if (withContent)
			{
				foreach (var node in this.FieldResultNodes)
				{
					node.Remove();
				}
			}
			this.End.Remove();
		}

		/// <summary>
		/// Gets the parent node of the field boundaries (Start, ..., End) that is closes to the start node.
		/// This node has NodeType.Paragraph most of the time, except if the whole field is within a special node.
		/// </summary>
		public Node GetParentNode()
		{
			Node parentNodeClosestToStart = null;
			var visitedNodesOfStart = new HashSet<Node>();
			var visitedNodesOfEnd = new HashSet<Node>();
			var currentNodeOfStart = this.Start.ParentNode;
			var currentNodeOfEnd = this.End.ParentNode;
			// Climbs from both boundaries one level per round and remembers the ancestors visited;
			// the first node reached by both climbs wins. For example, with the start in paragraph
			// P and the end in the following paragraph Q of the same body, round one compares P
			// with Q, then both step to the body and match. The method returns null when no shared
			// ancestor is found.
			while (parentNodeClosestToStart == null && (currentNodeOfStart != null || currentNodeOfEnd != null))
			{
				if (currentNodeOfStart == currentNodeOfEnd)
				{
					parentNodeClosestToStart = currentNodeOfStart;
				}
				else if (visitedNodesOfStart.Contains(currentNodeOfEnd))
				{
					parentNodeClosestToStart = currentNodeOfEnd;
				}
				else if (visitedNodesOfEnd.Contains(currentNodeOfStart))
				{
					parentNodeClosestToStart = currentNodeOfStart;
				}
				else
				{
					if (currentNodeOfStart != null)
					{
						visitedNodesOfStart.Add(currentNodeOfStart);
						currentNodeOfStart = currentNodeOfStart.ParentNode;
					}
					if (currentNodeOfEnd != null)
					{
						visitedNodesOfEnd.Add(currentNodeOfEnd);
						currentNodeOfEnd = currentNodeOfEnd.ParentNode;
					}
				}
			}
			return parentNodeClosestToStart;
		}

		private IEnumerable<Node> NextPreOrderNodes(Node startNode)
		{
			var currentNode = startNode;
			while (currentNode != null)
			{
				// Passing the node's own Document as the limit lets the walk run to the end of the
				// whole document. The sequence is lazy, so TakeWhile and First stop it early.
				currentNode = currentNode.NextPreOrder(currentNode.Document);
				if (currentNode != null)
				{
					yield return currentNode;
				}
			}
		}
	}
}
