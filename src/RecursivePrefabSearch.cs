/*
 * Collects every UILabel below this object in depth-first order, with each child before its own
 * descendants. It then asks each label either to load its text from file or to store its text
 * value to JSON. A UILabel on this object itself is not included, since the search starts from its
 * children.
 */
using System.Collections.Generic;
using UnityEngine;
public class RecursivePrefabSearch : MonoBehaviour
{
    public void RecursiveLoadTextFromLabel()
    {
        List<UILabel> labels = RecursiveSearchForUILabel(this.transform);

        foreach(var lb in labels)
        {
            lb.LoadTextFromFile();
        }
    }

    public List<UILabel> RecursiveSearchForUILabel(Transform child)
    {
        List<UILabel> labels = new List<UILabel>();
        if(child.childCount > 0)
        {
            foreach (Transform c in child)
            {
                UILabel label = c.GetComponent<UILabel>();
                if(label != null)
                {
                    labels.Add(label);
                }

                // Recursing into every child, labelled or not, reaches labels at any depth; for
                // example root, then A, then B under A, gives A's label and then B's label.
                labels.AddRange(RecursiveSearchForUILabel(c));
            }
        }

        return labels;
    }

    public void RecursiveUpdateOrCreateNewText()
    {
        List<UILabel> labels = RecursiveSearchForUILabel(this.transform);

        foreach (var lb in labels)
        {
            lb.TryStoreTexValueToJson(true);
        }
    }
}
