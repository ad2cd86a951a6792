// Scene 2's battle end and effects, as the Unity scene would hold them: the results window (BattleResults with its steps,
// the ship cards with their crew, the rewards cards), the effects' pools (ParticleController with its explosion, shot and
// line systems, FxContainer's materials) and the grid camera's shake.
using System.Collections.Generic;
using System.Linq;
using Assets.Battlefield.Scripts.Fx;
using Assets.Battlefield.Scripts.Manager;
using Assets.Battlefield.Scripts.Manager.GameResults;
using UnityEngine;
using UnityEngine.UI;
using static Scenes;

/// <summary>
/// Builds the battle end window, the particle systems and the camera shake for the scene that
/// BattleHost builds.
/// </summary>
public static class BattleEndHost
{
    /// <summary>
    /// Called from BattleHost.Build after Fill(bm), because it takes the battleResultPanel that
    /// Fill made there.
    /// </summary>
    public static void Build(BattleManager bm, FxContainer fx, GameObject gridCamera)
    {
        gridCamera.AddComponent<CameraShake>();
        // The material lists hold 4, 4 and 5 entries, each named with its index, for example "shot
        // 0" to "shot 4".
        fx.explosion8X8 = Materials("explosion8X8", 4);
        fx.explosion8X4 = Materials("explosion8X4", 4);
        fx.shotMaterials = Materials("shot", 5);
        var particles = Make<ParticleController>("ParticleController");
        // ParticleController's private fields get three particle systems and a line animator, each
        // a child of the controller.
        Set(particles, "_localExplosionSystem", Particle("LocalExplosion", particles.transform));
        Set(particles, "_remoteExplosionSystem", Particle("RemoteExplosion", particles.transform));
        Set(particles, "_shotSystem", Particle("Shot", particles.transform));
        var line = Make<UVTextureAnimator>("LineShot", particles.transform);
        line.soundController = line.gameObject.AddComponent<SoundController>();
        Set(particles, "lineShotSystem", line);

        // the results window: the outcome, rank and level, the ships with their crews, the rewards; the last step when there are none
        GameObject panel = BattleHost.Field<GameObject>(bm, "battleResultPanel");
        // Fill makes the results' UI fields as children of the panel. The lines below move them
        // under the step objects they belong to.
        var results = Fill(panel.AddComponent<BattleResults>());
        // The order sets the step indexes used below: 0 result, 1 rank, 2 ships, 3 rewards, with
        // noRewardsPanel last.
        var steps = new[] { "resultPanel", "rankPanel", "shipsPanel", "rewardsPanel", "noRewardsPanel" }.Select(n => Make(n, panel.transform)).ToList();
        Set(results, "panels", steps);
        // Index 0 is the lost panel and index 1 the win panel. The three stars go under the win
        // panel.
        var winLost = new[] { Make("lostPanel", steps[0].transform), Make("winPanel", steps[0].transform) };
        Set(results, "winLostPanels", winLost);
        Set(results, "winStars", Enumerable.Range(0, 3).Select(i => Make("star", winLost[1].transform)).ToArray());
        Under(steps[0].transform, Field<Text>(results, "resultText"));
        Under(steps[1].transform, Field<Image>(results, "rankImage"), Field<Text>(results, "rankValueText"), Field<Slider>(results, "rankSlider"),
            Field<Text>(results, "rankSliderText"), Field<Image>(results, "playerProfileImage"), Field<Text>(results, "levelValueText"),
            Field<Slider>(results, "levelSlider"), Field<Text>(results, "levelSliderText"));
        Field<GameObject>(results, "contentForShipInfoPrefabs").transform.parent = steps[2].transform;
        Field<GameObject>(results, "contentForShipRewards").transform.parent = steps[3].transform;
        // Both outcome panels and every star start hidden. The stars are read back from the field
        // just set.
        foreach (GameObject g in winLost.Concat(Field<GameObject[]>(results, "winStars"))) g.SetActive(false);
        Button exit = Label(Field<Button>(results, "exitButton"), "Exit");
        // The exit text is the Text child that the button got when Fill made it.
        Set(results, "exitButtonText", exit.GetComponentInChildren<Text>());
        Wire(exit, bm.LoadMetaScene);
        // Next and Back both call ChangeScrollStep, with false and true respectively.
        Wire(Label(Field<Button>(results, "buttonNext"), "Next"), () => results.ChangeScrollStep(false));
        Wire(Label(Field<Button>(results, "buttonBack"), "Back"), () => results.ChangeScrollStep(true));

        var ship = Fill(Make<ShipAllInfo>("ShipInfo"));
        Set(results, "shipInfoPrefab", EngineLoop.MakePrefab(ship));
        var info = Fill(Make<ObjectInfo>("ObjectInfo"));
        // The points value text is moved under its panel. The cross and rise objects start hidden.
        Under(Field<GameObject>(info, "pointsPanel").transform, Field<Text>(info, "pointsValue"));
        Field<GameObject>(info, "cross").SetActive(false);
        Field<GameObject>(info, "rise").SetActive(false);
        results.objectInfoPrefab = EngineLoop.MakePrefab(info);
        var rewards = Fill(Make<RewardsShip>("RewardsShip"));
        // Each of the six reward texts gets a label, with an empty label for the value texts, and
        // starts hidden.
        foreach (var (field, label) in new[] { ("energyText", "Energy"), ("energyValueText", ""), ("bonusText", "Blueprints"), ("bonusValueText", ""),
            ("totalEnergyText", "Energy"), ("totalEnergyValueText", "") })
        {
            Field<Text>(rewards, field).text = label;
            Field<Text>(rewards, field).gameObject.SetActive(false);
        }
        Set(results, "rewardsShipPrefab", EngineLoop.MakePrefab(rewards));
    }

    static List<Material> Materials(string name, int count) => Enumerable.Range(0, count).Select(i => new Material { name = name + " " + i }).ToList();

    // A pooled particle system: the particles with their renderer and sounds, and the floating status text.
    static ParticleScript Particle(string name, Transform parent)
    {
        // The status text is a hidden child TextMesh. The particle system, renderer and sound
        // controller share the script's object.
        var p = Make<ParticleScript>(name, parent);
        p.gameObject.AddComponent<ParticleSystem>();
        p.gameObject.AddComponent<MeshRenderer>();
        p.soundController = p.gameObject.AddComponent<SoundController>();
        p.shotStatusText = Make<TextMesh>("shotStatusText", p.transform);
        p.shotStatusText.gameObject.SetActive(false);
        return p;
    }

    /// <summary>
    /// Forwards to BattleHost.Field, so the field reads above take the same form as BattleHost's.
    /// </summary>
    static T Field<T>(object script, string name) => BattleHost.Field<T>(script, name);
}
