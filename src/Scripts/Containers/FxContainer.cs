/*
 * Holds lists of effect materials and crew interference sprites as public fields, which Unity
 * serializes so they can be filled in the editor.
 */
using System.Collections.Generic;
using AC.AdvancedColor;
using UnityEngine;

public class FxContainer : AutoSingletonBehaviour<FxContainer>
{
    public List<Material> explosion8X8;
    public List<Material> explosion8X4;
    public List<Material> shotMaterials;
    public List<Material> lineShotMaterials;
    public List<Material> processMaterials;
    public List<Sprite> crewInterferences;
}
