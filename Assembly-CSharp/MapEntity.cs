/*
 * Base for scene objects that stand for a model node. SetType first lets the subclass store the
 * node under its own type. It then labels the child Text with the node's name and renames the
 * GameObject to "NodeType-nameWithoutSpaces".
 */
using UnityEngine;
using UnityEngine.UI;
using RIOModel;

public abstract class MapEntity : MonoBehaviour
{
    protected abstract void OnSetType<T>(T val) where T : UnityNode;
    public abstract UnityNode GetNode();

    public void SetType<T>(T val) where T : UnityNode {
        OnSetType<T>(val);
        // The label text is the node's own name.
        if (!string.IsNullOrEmpty(val.name))
        {
            Text text = GetComponentInChildren<Text>();
            if (text != null)
            {
                text.text = val.name;
                // Lowers each RGB channel of the mesh colour by 0.2, so 0.8 grey becomes 0.6.
                text.color = GetComponentInChildren<MeshRenderer>().material.color + new Color(-0.2f, -0.2f, -0.2f);
            }
        }

        gameObject.name = val.NodeType + "-" + val.name.Replace(" ", string.Empty);
    }
}
