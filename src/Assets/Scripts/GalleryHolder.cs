/*
 * An empty MonoBehaviour: attaching it adds no fields or behaviour to an object.
 */
using UnityEngine;

public class GalleryHolder : MonoBehaviour
{
}
