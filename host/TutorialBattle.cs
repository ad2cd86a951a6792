// The tutorial battle's guide (FirstTutorialBattle), in the battle scenes 2 and 3 after their frame: the darkers, the
// dialogue of the captain and the mechanic (tapped to go on), the click field over the hex or button to press with its hint,
// and its pointers to the battle's buttons. Out of the tutorial it switches itself off.
using System.Linq;
using Assets.Battlefield.Scripts.Manager;
using BattleTutorial;
using UnityEngine;
using UnityEngine.UI;
using static Scenes;

public static class TutorialBattle
{
    /// <summary>
    /// Wires the tutorial guide to the battle scene's objects found by name. Every name looked up
    /// here must exist in the scene.
    /// </summary>
    public static void Build()
    {
        // First throws when no object has the name, so renaming a scene object stops the whole
        // build.
        GameObject Named(string name) => EngineLoop.AllObjects.First(o => o.name == name);
        var bm = Named("BattleManager").GetComponent<BattleManager>();
        var energy = Named("EnergyDistribution").GetComponent<Assets.Battlefield.Scripts.Bodies.EnergyDistribution>();
        // The guide goes on the canvas two levels above the energy panel, so it shares that canvas
        // with the battle buttons.
        Transform canvas = energy.transform.parent.parent;

        var guide = Make<FirstTutorialBattle>("tutorial", canvas);
        Set(guide, "cam", Named("UICamera").GetComponent<Camera>());
        guide.darker = Make<Image>("darker", guide.transform).gameObject;
        guide.halfDarker = Make<Image>("halfDarker", guide.transform).gameObject;
        var dialog = Make("dialog", guide.transform).AddComponent<Button>();
        guide.dialogPanel = dialog.gameObject;
        // the newer phrase first, as the dialog's label
        guide.dialogs = new[] { "bottom", "top" }.Select(n =>
        {
            var m = Make<DialogMessage>(n, dialog.transform);
            m.phraseField = Make<Text>("phrase", m.transform);
            m.gameObject.SetActive(false);
            return new FirstTutorialBattle.Dialogue { dialog = m, image = Make<Image>("face", m.transform) };
        }).Reverse().ToList();
        guide.continueText = Make<Text>("tapToContinue", dialog.transform).gameObject;
        guide.continueText.GetComponent<Text>().text = "Tap to continue";
        // One sprite per crew member, each named after its enum value.
        guide.sprites = new[] { FirstTutorialBattle.CrewSprites.captain, FirstTutorialBattle.CrewSprites.mechanic }
            .Select(s => new FirstTutorialBattle.CrewDictionary { type = s, sprite = new Sprite { name = s.ToString() } }).ToList();
        guide.clickField = Make<Button>("tapHere", guide.transform).gameObject;
        guide.clickImage = (RectTransform)guide.clickField.transform;
        guide.hintBg = Make("hint", guide.transform);
        guide.hintText = Make<Text>("hintText", guide.hintBg.transform);

        guide.vectorButton = Named("MoveButton");
        guide.moveButton = guide.vectorButton.GetComponent<Button>();
        guide.moveButton.interactable = false; // as the scene holds it until the first turn's energy is set
        guide.energyDistributionButton = Named("EnergyButton");
        guide.crewPanel = Named("Crew");
        guide.capsuleButton = Named("EvacuationButton");
        guide.exitButton = Named("leaveBattleButton");
        guide.chatPanel = bm.chat.gameObject;
        guide.endTurnButton = Named("EndTurnButton");
        guide.cancelActionsButton = Named("CancelButton");
        guide.uiEnergyDist = energy;
        guide.energyDistributionBg = energy.transform.parent.gameObject;
        guide.endSliders = new[] { energy.engineSlider.gameObject, energy.shieldSlider.gameObject, energy.weaponSlider.gameObject };
        Fill(guide);
        // This runs after Fill, so these overlays start hidden.
        foreach (GameObject hidden in new[] { guide.darker, guide.halfDarker, guide.dialogPanel, guide.nonDarker, guide.clickField, guide.continueText, guide.hintBg })
            hidden.SetActive(false);
    }
}
