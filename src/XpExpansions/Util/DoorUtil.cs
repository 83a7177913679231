using AIGraph;
using UnityEngine;

namespace XpExpansions.Util;

public static class DoorUtil
{
    /// <summary>
    /// The course node at the position in the given node's dimension, so that a mine moved through a door belongs to
    /// the room it now stands in; the given node where the lookup finds none.
    /// </summary>
    public static AIG_CourseNode GetCorrectNode(Vector3 position, AIG_CourseNode node)
    {
        return AIG_CourseNode.TryGetCourseNode(node.m_dimension, position, 1f, out var found) ? found : node;
    }
}
