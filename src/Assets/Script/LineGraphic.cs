/*
 * A maskable UI graphic that holds a target RectTransform, toTransform.
 */
using UnityEngine;
using UnityEngine.UI;

public class LineGraphic : MaskableGraphic
{
    public RectTransform toTransform;
}
