/*
 * Represents a battle ship on the hex grid and lets the player plan its move and shots for a turn,
 * then plays them back. Init reads the ship's state from a DataStorage through Deserialize, then
 * sets up the crew, corp textures, engine energy cost, target tracking and sounds. During
 * planning, the changedMoveCell setter, SetShot and DeleteActions charge or refund currentEnergy,
 * record actions through BattleManager and keep the path and targets in step with the hex map
 * colours. During playback, StartEngines, MoveTo and EndMove animate the planned move, and
 * TargetShot, HexShot and Destroy play particle effects.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Battlefield.Scripts.Crew;
using Assets.Battlefield.Scripts.Fx;
using Assets.Battlefield.Scripts.Grid;
using Assets.Battlefield.Scripts.Manager;
using Assets.Battlefield.Scripts.Manager.UIManager;
using Assets.Battlefield.Scripts.Results;
using BattleGrid;
using BattleScene.Bodies;
using BattleScene.Bodies.ForBattleOnly;
using GServer.Containers;
using stationGrid;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Bodies
{
	public class Ship : PhysicalBody
	{
		/// <summary>
		/// Rotation applied to the scan marker on every frame of ScanAreaMarker, 0.1 degrees around
		/// z.
		/// </summary>
		readonly Vector3 DELTA_VECTOR = new Vector3(0, 0, 0.1f);

		EnergyDistribution _energyDistribution = new EnergyDistribution();

		private struct Targets
		{
			public List<HexCell> shootTargets;
			/// <summary>
			/// Maps the id of a ship opened in the module grid to the indices of its modules this
			/// ship targets; an index appears once per shot, so repeats are kept.
			/// </summary>
			public Dictionary<int, List<int>> openedShipsTargets; // modules values of openedShipId <SHIP:ID,TARGETS>
			public List<HexCell> biochipTargets;
		}

		Targets targets = new Targets();

		[SerializeField] private ParticleSystem startEnginesSystem;
		[SerializeField] private ParticleSystem enginesSystem;
		[SerializeField] private ParticleSystem _illumination;
		[SerializeField] private SpriteRenderer scanAreaMarker;

		Coroutine scanAreaCoroutine;

		AllyState _allyState;

		bool _isDeactivated;
		int energyForMove;
		int _evacuatedTurns;
		Material illuminationMaterial;
		WeaponContainer _activeWeaponContainer;
		Corp _corp = new Corp();
		GeneralParametersStruct _generalParameters;
		List<Module> _modules = new List<Module>();
		List<Crewmember> _crews = new List<Crewmember>();
		List<HexCell> _path = new List<HexCell>();
		LeaveBattleStatus _leaveBattleStatus;
		protected string _playerToken;
		public bool isActive;

		List<int> _visibleObjects = new List<int>();
		List<int> _scannedObjects = new List<int>();

		public int evacuatedTurns
		{
			get { return _evacuatedTurns; }
			set
			{
				// Only the value 3 is stored; any other value is ignored, so the setter can never
				// clear the counter. Deserialize writes the field directly.
				if (value == 3)
				{
					_evacuatedTurns = 3;
				}
			}
		}

		public bool isDeactivated
		{
			// A ship with any evacuated turns counts as deactivated whatever the flag holds.
			get { return _isDeactivated || _evacuatedTurns > 0; }
			set
			{
				// The flag can only go from false to true; assigning false has no effect.
				if (!isDeactivated && value)
				{
					_isDeactivated = value;
				}
			}
		}

		public AllyState allyState
		{
			get { return _allyState; }
		}

		public string token
		{
			get { return _playerToken; }
		}

		public GeneralParametersStruct generalParameters
		{
			get { return _generalParameters; }
		}

		public Corp corp
		{
			get { return _corp; }
		}

		public List<Module> modules
		{
			get { return _modules; }
		}

		public List<Crewmember> crews
		{
			get { return _crews; }
		}

		public List<HexCell> path
		{
			get { return _path; }
		}

		public HexCell changedMoveCell
		{
			// With no planned move this falls back to the current cell, so callers always get a
			// cell.
			get { return _changedMoveCell ?? _cell; }
			set
			{
				// Null cancels the planned move. The move energy is refunded only if a different
				// cell was planned, the move action is saved with null, and the path shrinks to
				// the current cell.
				if (value == null)
				{
					if (_changedMoveCell != _cell)
					{
						IncEnergyForMove();
					}
					_changedMoveCell = _cell;
					BattleManager.Current.CreateAndSaveMoveAction(id, value);
					_path.Clear();
					_path.Add(_cell);
					HexMapEditor.Current.ClearSpecificCells(EColors.movePath);
				}
				else
				{
					// Cells painted in the invisible colour are rejected; only the colour clears
					// at the end.
					if (value.color != HexMapEditor.Current.GetColor(EColors.invisible))
					{
						// Costs are added to currentEnergy, so the check is against
						// -energyForMove. Range is flightRange scaled by the engine share:
						// flightRange 10 with engines at 50 allows 5 cells. With energyForMove -3,
						// at least 3 energy is needed and 3 is taken.
						if ((_generalParameters.currentEnergy >= -energyForMove)
						    && (HexMapEditor.Current.GetDistance(cell, value)
						        <= (generalParameters.flightRange*
						            energyDistribution.engines/100f)))
						{
							_changedMoveCell = value;
							BattleManager.Current.CreateAndSaveMoveAction(id, value);
							_path.Clear();
							path.Add(cell);
							HexMapEditor.Current.ClearAllColoredCells();
							// The path is the current cell followed by the cells CubeLineDraw
							// returns between start and destination.
							_path.AddRange(HexMapEditor.Current.CubeLineDraw(_cell, _changedMoveCell));
							HexMapEditor.Current.CubeLineDraw(_cell, _changedMoveCell);

							_generalParameters.currentEnergy += energyForMove;
						}
						else if (_generalParameters.currentEnergy >= -energyForMove)
						{
							Debug.Log("Distance: " + HexMapEditor.Current.GetDistance(cell, value) + " "
							          + (generalParameters.flightRange*energyDistribution.engines/100f));
						}
						else
						{
							Debug.Log("Energy: " + _generalParameters.currentEnergy + " " + (-energyForMove));
						}
					}
				}
				// Runs for every assignment, accepted or not, so the map colours and active points
				// are refreshed each time.
				HexMapEditor.Current.ClearAllColoredCells();
				BattleManager.Current.ChangeActivePoints();
			}
		}

		public EnergyDistribution energyDistribution
		{
			get { return _energyDistribution; }
			set
			{
				// Copies the values into the existing instance instead of replacing it, so other
				// holders of that instance see the change.
				_energyDistribution.SetDistribution(value);
				if (BattleManager.Current.activeShip == this)
				{
					BattleManager.Current.SetEnergyPercents();
				}
			}
		}

		public WeaponContainer activeWeaponContainer
		{
			get { return _activeWeaponContainer; }
			set
			{
				if (_activeWeaponContainer != null)
				{
					// The previous container is told it is no longer active before the new one
					// takes over.
					_activeWeaponContainer.ActivateAnotherContainer();
				}
				// The weapon panel is toggled only when the selection changes between none and
				// some, not when one container replaces another.
				if ((value == null) ^ (_activeWeaponContainer == null))
				{
					UIScroller.Current.ChangeWeaponContainer(value != null);
				}
				if (value != null)
				{
					value.ChangeThisWeaponInfo();
				}
				_activeWeaponContainer = value;
			}
		}

		public List<int> scannedObjects
		{
			get { return _scannedObjects; }
		}

		public LeaveBattleStatus leaveBattleStatus
		{
			get { return _leaveBattleStatus; }
		}

		public Color shipIlluminationColor
		{
			// The tint lives in the illumination material's _TintColor shader property.
			get { return illuminationMaterial.GetColor("_TintColor"); }
			set { illuminationMaterial.SetColor("_TintColor", value); }
		}

		public override void Init(DataStorage ds, bool visible)
		{
			type = ECreatableObjects.ship;
			modules.Clear();
			_visibleObjects.Clear();
			_scannedObjects.Clear();

			// Deserialize must come first; the crew, corp, module list and engine cost below all
			// depend on what it reads.
			Deserialize(ds);
			foreach (var crew in _crews)
			{
				crew.InitCrewmember(this);
			}

			_corp.InitCorp(this);
			// If no corp entry matches, corpInfo is null and the texture setup throws; the
			// exception is caught and only logged, leaving the default texture.
			Module_Info corpInfo = DontDestroy.corps.Find(x => x.desc_id == _corp.desc);
			try
			{
				material = GetComponent<MeshRenderer>().materials[0];
				material.mainTexture = corpInfo.icon.texture;
				material.SetTexture(1, corpInfo.texture);
			}
			catch (System.NullReferenceException)
			{
				Debug.Log("Tutor bug. corp_desc_id:" + _corp.desc);
			}
			illuminationMaterial = _illumination.GetComponent<Renderer>().material;

			_path.Clear();
			_path.Add(_cell);
			// Computed after Deserialize so it sums the freshly read engine modules.
			SetEnergyForMove();

			targets.openedShipsTargets = new Dictionary<int, List<int>>();
			targets.shootTargets = new List<HexCell>();
			targets.biochipTargets = new List<HexCell>();

			// On a repeated Init the sound controller already exists, so its tracks are not added
			// a second time.
			if (soundController == null)
			{
				InitSoundController();
				soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.shipMoving1));
				soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.shipMoving2));
			}

			MakeVisibleAtTheBeginning(visible);
		}

		protected override void MakeVisibleAtTheBeginning(bool visible)
		{
			if (!visible)
			{
				// Hidden ships stay fully transparent with no illumination until Attenuation fades
				// them in.
				material.color = new Color(1, 1, 1, 0);
				_illumination.Stop();
			}
			else
			{
				material.color = Color.white;
				switch (_allyState)
				{
					case AllyState.our:
						shipIlluminationColor = LogManager.blueColor;
						break;
					case AllyState.enemy:
						shipIlluminationColor = LogManager.redColor;
						break;
					case AllyState.friend:
						shipIlluminationColor = LogManager.greenColor;
						break;
					default:
						break;
				}
				_illumination.Play();
			}
			_visible = visible;
		}

		public override IEnumerator Attenuation()
		{
			if (_visible)
			{
				_illumination.Stop();
				enginesSystem.Stop();
				// Fades in steps of 0.1 alpha every 0.1 s, about one second, then flips _visible
				// so the next call reverses the fade.
				while (material.color.a > 0)
				{
					material.color = new Color(1, 1, 1, material.color.a - 0.1f);
					yield return new WaitForSeconds(0.1f);
				}
			}
			else
			{
				_illumination.Play();
				while (material.color.a < 1)
				{
					material.color = new Color(1, 1, 1, material.color.a + 0.1f);
					yield return new WaitForSeconds(0.1f);
				}
			}
			try
			{
				// Hidden ships become non-interactive and revealed ones interactive; a body
				// without a Button is skipped through the caught exception.
				GetComponent<UnityEngine.UI.Button>().interactable = !_visible;
			}
			catch (System.NullReferenceException)
			{
			}
			_visible = !_visible;
		}

		IEnumerator ScanAreaMarker()
		{
			// Loops forever, fading the marker in and out by 0.01 alpha per frame while rotating
			// it; only SetScanStatus stops it.
			while (true)
			{
				while (scanAreaMarker.color.a < 1)
				{
					scanAreaMarker.color = new Color(1, 1, 1, scanAreaMarker.color.a + 0.01f);
					scanAreaMarker.transform.Rotate(DELTA_VECTOR);
					yield return null;
				}
				yield return null;
				while (scanAreaMarker.color.a > 0)
				{
					scanAreaMarker.color = new Color(1, 1, 1, scanAreaMarker.color.a - 0.01f);
					scanAreaMarker.transform.Rotate(DELTA_VECTOR);
					yield return null;
				}
				yield return null;
			}
		}

		protected override IEnumerator TargetShot(TargetShotSaver saver)
		{
			PhysicalBody target = BattleManager.Current.GetObject(saver.target);
			yield return StartCoroutine(ParticleController.Current.PlayParticles(transform, target,
				GetModule(saver.weaponIndex), true, type, saver));
		}

		protected override IEnumerator HexShot(HexShotSaver hexSaver)
		{
			yield return StartCoroutine(ParticleController.Current.PlayParticles(transform, hexSaver.cell.position,
				GetModule(hexSaver.weaponIndex), hexSaver));
			// A non-negative id marks a body hit at that cell; its Attenuation toggles its
			// visibility.
			if (hexSaver.creatableObjectId >= 0)
			{
				PhysicalBody victim = BattleManager.Current.GetObject(hexSaver.creatableObjectId);
				if (victim != null)
				{
					StartCoroutine(victim.Attenuation());
				}
			}
		}

		public override IEnumerator Destroy(DestructionSaver saver)
		{
			if (!saver.isModule)
			{
				yield return
					StartCoroutine(ParticleController.Current.PlayParticles(this, saver));

				BattleManager.Current.DestroyObject(this);
				gameObject.SetActive(false);
				yield return null;
			}
			else
			{
				// A module loss plays the effect on a temporary body at the ship's position, so
				// the ship itself is neither destroyed nor hidden.
				PhysicalBody phantom = new PhysicalBody();
				phantom.vector = vector;
				yield return StartCoroutine(ParticleController.Current.PlayParticles(phantom, saver));
			}
		}

		public bool CanMove()
		{
			// True when a move is already planned, or when the ship has range and currentEnergy is
			// strictly above the move cost.
			return (_changedMoveCell != _cell) || ((generalParameters.flightRange > 0) && (-energyForMove < generalParameters.currentEnergy));
		}

		public void SetScanStatus()
		{
			// The scan marker appears only on ships not ours that the active ship has scanned; the
			// coroutine is started once and reset to transparent when stopped.
			if (_allyState != AllyState.our && BattleManager.Current.activeShip.scannedObjects.Contains(id))
			{
				if (scanAreaCoroutine == null)
				{
					scanAreaCoroutine = StartCoroutine(ScanAreaMarker());
				}
			}
			else if (scanAreaCoroutine != null)
			{
				StopCoroutine(scanAreaCoroutine);
				scanAreaCoroutine = null;
				scanAreaMarker.color = new Color(1, 1, 1, 0);
			}
		}

		public void SetAllyState(AllyState state)
		{
			_allyState = state;
		}

		public List<int> GetShipHexTargets(int id)
		{
			if (targets.openedShipsTargets.ContainsKey(id))
			{
				return targets.openedShipsTargets[id];
			}
			// Returns null, not an empty list, when no module of that ship is targeted.
			return null;
		}

		public void SetHexColors()
		{
			// Redraws the planned move line and paints every recorded shot target; a null
			// reference in either step is swallowed so the other still runs.
			try
			{
				HexMapEditor.Current.CubeLineDraw(_cell, changedMoveCell);
			}
			catch (System.NullReferenceException)
			{
			}

			try
			{
				HexMapEditor.Current.SelectColor(EColors.shootTarget);
				foreach (var victim in targets.shootTargets)
				{
					HexMapEditor.Current.EditCell(victim);
				}
			}
			catch (System.NullReferenceException)
			{
			}
		}

		public void IncEnergyForMove()
		{
			// Undoes the charge made when a move was accepted, since energyForMove was added then.
			_generalParameters.currentEnergy -= energyForMove;
		}

		public bool HaveEnergyForShot()
		{
			return generalParameters.currentEnergy >= -activeWeaponContainer.energyForShot;
		}

		private void SetEnergyForMove()
		{
			energyForMove = 0;
			List<Module> enginesList = modules.FindAll(
				s => s.type == Module.ModuleType.engine);
			foreach (var engine in enginesList)
			{
				energyForMove += engine.generalParameters.energy;
			}
		}

		public Module GetModule(int index)
		{
			return _modules.Find(s => s.index == index);
		}

		public List<Module> GetWeapons()
		{
			// Depends on the module type ordering: every type up to and including capmass counts
			// as a weapon.
			return _modules.FindAll(s => (s.type <= Module.ModuleType.capmass));
		}

		public bool ContainsModule(int index)
		{
			if (_modules.Find(s => (s.index == index)) != null)
			{
				return true;
			}
			return false;
		}

		public Crewmember GetCrew(int id)
		{
			return _crews.Find(s => (s.id == id));
		}

		public void OpenShip()
		{
			// The module grid opens only in the planning, shot-changing and action-cancelling
			// states, and only for our ships or ones the active ship has scanned.
			if (BattleManager.Current.state == GameState.planing
			    || BattleManager.Current.state == GameState.changeShot
			    || BattleManager.Current.state == GameState.cancelActions)
			{
				Ship playerShip = BattleManager.Current.activeShip;
				if ((allyState == AllyState.our) || playerShip.scannedObjects.Contains(id))
				{
					BattleManager.Current.shipModulesGrid.gameObject.SetActive(true);
					BattleManager.Current.shipModulesGrid.CreateShipGrid(this);
				}
			}
		}

		public void OpenShip(List<int> targets)
		{
			OpenShip();
			// The targets are passed to the grid even when OpenShip did not open it.
			BattleManager.Current.shipModulesGrid.SetTargets(targets);
		}

		public void SetShot(HexCell cellVictim)
		{
			// Records the action, charges the shot cost, spends one charge of the active container
			// and marks the cell once more as targeted.
			BattleManager.Current.CreateAndSaveShotAction(id, cellVictim);
			_generalParameters.currentEnergy += activeWeaponContainer.energyForShot;
			BattleManager.Current.ChangeActivePoints();
			activeWeaponContainer.count--;
			cellVictim.shotsCount++;
			targets.shootTargets.Add(cellVictim);
		}

		public void SetShot(int moduleIndex, HexCell cellVictim)
		{
			BattleManager.Current.CreateAndSaveShotAction(id, cellVictim, moduleIndex);
			_generalParameters.currentEnergy += activeWeaponContainer.energyForShot;
			BattleManager.Current.ChangeActivePoints();
			activeWeaponContainer.count--;
			targets.shootTargets.Add(cellVictim);
			cellVictim.shotsCount++;

			// The target cell must hold a body; its id keys the module indices targeted on that
			// ship.
			int shipID = BattleManager.Current.GetObjectInCell(cellVictim).id;
			if (targets.openedShipsTargets.ContainsKey(shipID))
			{
				targets.openedShipsTargets[shipID].Add(moduleIndex);
			}
			else
			{
				targets.openedShipsTargets[shipID] = new List<int>();
				targets.openedShipsTargets[shipID].Add(moduleIndex);
			}
		}

		public void DeleteActions(HexCell actionCell)
		{
			// A cell on the planned path cancels the whole move through the setter, which refunds
			// its energy.
			if (_path.Contains(actionCell))
			{
				changedMoveCell = null;
			}
			BattleManager.Current.DeleteActionsForActiveShipInCell(actionCell);
			// Targets are matched by coordinates, so every entry for that cell is removed
			// whichever HexCell instance was stored.
			targets.shootTargets.RemoveAll(s => s.coordinates.Equals(actionCell.coordinates));
			targets.biochipTargets.RemoveAll(s => s.coordinates.Equals(actionCell.coordinates));

			HexMapEditor.Current.SelectColor(EColors.invisible);
			HexMapEditor.Current.EditCell(actionCell);
			actionCell.shotsCount = 0;
		}

		public void DeleteActions(int shipID, int moduleIndex)
		{
			BattleManager.Current.DeleteActionsForActiveShipInShip(shipID, moduleIndex);

			// The ship id must already be a key, or the lookup throws. Once no module of that ship
			// is targeted, its cell is cleared from shot targets and repainted.
			targets.openedShipsTargets[shipID].RemoveAll(s => s == moduleIndex);
			if (targets.openedShipsTargets[shipID].Count == 0)
			{
				Ship ship = (Ship) BattleManager.Current.GetObject(shipID);
				targets.shootTargets.RemoveAll(s => s.coordinates.Equals(ship.cell.coordinates));
				targets.openedShipsTargets.Remove(shipID);

				HexMapEditor.Current.SelectColor(EColors.invisible);
				HexMapEditor.Current.EditCell(ship.cell);
				ship.cell.shotsCount = 0;
			}
		}

		public void CancelActions()
		{
			// Going through the setters refunds the move, saves the cancelled move and resets the
			// weapon panel; the energy is then reset to full anyway.
			changedMoveCell = null;
			activeWeaponContainer = null;
			targets.openedShipsTargets.Clear();
			targets.shootTargets.Clear();
			_generalParameters.currentEnergy = generalParameters.energy;
		}

		public void ReturnShoots(int moduleIndex)
		{
			Module module = GetModule(moduleIndex);
			_generalParameters.currentEnergy -= module.generalParameters.energy;
			BattleManager.Current.ChangeActivePoints();
			// Gives back the module's energy and one charge of its weapon container after a
			// planned shot is withdrawn.
			BattleManager.Current.GetWeaponContainer(id, moduleIndex).count++;
		}

		public IEnumerator StartEngines()
		{
			if (!base.changedMoveCell.Equals(_cell))
			{
				if (_visible)
				{
					soundController.PlayTrack(SoundsContainer.TrackNames.shipMoving1.ToString());
					startEnginesSystem.Play();
					// Waits until either the start effect or the start sound ends before switching
					// to the looping engine effect and second track.
					while (startEnginesSystem.isPlaying && soundController.isPlaying)
					{
						yield return null;
					}
					enginesSystem.Play();
					soundController.PlayTrack(SoundsContainer.TrackNames.shipMoving2.ToString());
				}
				else
				{
					// An unseen ship plays nothing but still waits, so playback timing goes on.
					yield return new WaitForSeconds(startEnginesSystem.time);
				}
			}
		}

		public override IEnumerator MoveTo()
		{
			if (!base.changedMoveCell.Equals(_cell))
			{
				Vector3 target = base.changedMoveCell.position;
				// Ships move at a fixed height of 400.
				target.y = 400;
				int pathLength = HexMapEditor.Current.GetDistance(_cell, base.changedMoveCell);
				while (!PhaseManager.Current.endActionsPhase
				       && (Vector3.Distance(transform.position, target) != 0))
				{
					// Each step covers pathLength / _maxIterationsCount world units, since
					// iterationTime cancels out; a 4-cell move with 20 iterations moves 0.2 units
					// per step.
					transform.position = Vector3.MoveTowards(transform.position, target,
						PhaseManager.Current.iterationTime*
						pathLength/(PhaseManager.Current._maxIterationsCount*PhaseManager.Current.iterationTime));
					vector = transform.position;
					yield return new WaitForSeconds(Time.fixedDeltaTime);
				}
				// Snaps to the target even if the phase ended before arrival.
				EndMove(target);
			}
			yield break;
		}

		protected override void EndMove(Vector3 target)
		{
			transform.position = target;
			vector = transform.position;
			// _cell is updated before the setter runs, so it finds no distinct planned cell and
			// refunds nothing while resetting the path.
			_cell = base.changedMoveCell;
			changedMoveCell = null;
			GameObject enginesObj = enginesSystem.GetComponent<Transform>().gameObject;
			soundController.StopPlaying();
			enginesSystem.Stop();
			// Turning the engine object off and on again resets its particle system for the next
			// move.
			enginesObj.SetActive(false);
			enginesObj.SetActive(true);
		}

		public void Deserialize(DataStorage ds)
		{
			// The reads follow a fixed order that must match how the data was written; any change
			// shifts every later field.
			_playerToken = ds.ReadString();
			InitCell(ds, true);
			_generalParameters.ReadFromDs(ds);
			_corp.ReadFromDs(ds);
			BattleManager.RefreshList(ref _modules, ds);
			energyDistribution.ReadFromDs(ds);
			_visibleObjects.DeserializeFrom(ds);
			_scannedObjects.DeserializeFrom(ds);
			_leaveBattleStatus = (LeaveBattleStatus) ds.ReadInt32();
			BattleManager.RefreshList(ref _crews, ds);
			_evacuatedTurns = ds.ReadInt32();
		}
	}
}
