/*
 * Base behaviour for bodies on the hex battlefield. Init reads state from a DataStorage stream and
 * places the body on a current cell and, optionally, a pending move cell. RotateTo and MoveTo turn
 * and slide the body toward the pending cell, and EndMove commits it. Action replays server
 * results in iteration order: it waits for PhaseManager to reach each iteration, then hands shots,
 * destruction, collisions and visibility changes to virtual coroutines. Visibility lives in
 * _visible and the material alpha, and Attenuation flips both.
 */
using Assets.Battlefield.Scripts.Fx;
using Assets.Battlefield.Scripts.Manager;
using Assets.Battlefield.Scripts.Results;
using Assets.Battlefield.Scripts.Results.Impls;
using BattleGrid;
using GServer.Containers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Bodies {
    public class PhysicalBody : MonoBehaviour  {
        /// <summary>
        /// Base mesh scale; Asteroid multiplies the X and Z values by its size.
        /// </summary>
        protected static readonly float standartSizeX = 1.55f;
        protected static readonly float standartSizeY = 1f;
        protected static readonly float standartSizeZ = 1.8f;

        [SerializeField]
        protected Material material;

        protected bool _visible;
        protected ECreatableObjects _type=ECreatableObjects.phantom;
        protected int _id;
        protected HexCell _cell;
        /// <summary>
        /// Cell the body will move to this phase; null means no move is pending.
        /// </summary>
        protected HexCell _changedMoveCell;

        protected SoundController soundController;

        /// <summary>
        /// Copy of transform.position, refreshed whenever InitCell, MoveTo or EndMove moves the
        /// body.
        /// </summary>
        public Vector3 vector = new Vector3();

        public PhysicalBody() {
            // Placeholder type; each subclass's Init overwrites it with its own kind.
            type = ECreatableObjects.physicalBody;
        }

        public bool visible {
            get { return _visible; }
        }

        /// <summary>
        /// Falls back to the current cell, so "changedMoveCell equals cell" is how the movement
        /// code detects that no move is pending.
        /// </summary>
        public virtual HexCell changedMoveCell {
            get {
                if (_changedMoveCell != null)
                    return _changedMoveCell;
                return _cell; }
        }
        public int id {
            get { return _id; }
            set { _id = value; }
        }

        public HexCell cell {
            get { return _cell; }
        }

        public ECreatableObjects type {
            get { return _type; }
            protected set {
                _type = value; 
            }
        }

        public string name
        {
            get
            {
                // Only ships report a custom name, taken from their corp; every other body reports
                // its enum name.
                if (type == ECreatableObjects.ship)
                    return ((Ship)this).corp.name;
                return type.ToString();
            }
        }

        #region Action

        /// <summary>
        /// Works on a sorted copy, so the caller's list is not reordered or emptied.
        /// </summary>
        public IEnumerator Action(List<ResultSaver> results) {
            List<ResultSaver> result = new List<ResultSaver>();
            result.AddRange(results);
            result = result.OrderBy(o => o.iteration).ToList();

            while (result.Count > 0) {
                // Polls once per frame until the phase manager reaches this result's iteration.
                while (result[0].iteration > PhaseManager.Current._iterationNumber)
                {
                    yield return null;
                }

                switch (result[0].type) {
                    case ResultSaver.ResultType.TargetShot:

                        // Shots start at a random moment within the first half of the iteration.
                        // StartCoroutine does not wait for the shot, so the next result can begin
                        // while it plays.
                        yield return new WaitForSeconds(UnityEngine.Random.Range(0, PhaseManager.Current.iterationTime / 2));

                        TargetShotSaver saver = (TargetShotSaver)result[0];
                        LogManager.WriteLog(saver);
                        StartCoroutine(TargetShot(saver));
                        break;
                    case ResultSaver.ResultType.HexShot:

                        yield return new WaitForSeconds(UnityEngine.Random.Range(0, PhaseManager.Current.iterationTime / 2));

                        HexShotSaver hexSaver = (HexShotSaver)result[0];
                        LogManager.WriteLog(hexSaver);
                        StartCoroutine(HexShot(hexSaver));
                        break;

                    case ResultSaver.ResultType.Destruction:
                        LogManager.WriteLog((DestructionSaver)result[0]);
                        StartCoroutine(Destroy((DestructionSaver)result[0]));
                        break;

                    case ResultSaver.ResultType.Collision:
                        CollisionSaver colSaver = (CollisionSaver) result[0];

                        // A collision only plays a sound; it does not move or hide the body.
                        soundController.PlayTrack(SoundsContainer.TrackNames.collision.ToString(), 0);
                        
                        LogManager.WriteLog(colSaver);
                        break;

                    case ResultSaver.ResultType.Disappearing:
                        LogManager.WriteLog((DisappearingSaver) result[0]);
                        // Disappearing and escaping both flip visibility through Attenuation,
                        // which fades a visible body out.
                        StartCoroutine(Attenuation());
                        break;

                    case ResultSaver.ResultType.Escaping:
                        LogManager.WriteLog((EscapingSaver) result[0]);
                        StartCoroutine(Attenuation());
                        break;

                    case ResultSaver.ResultType.Delay:
                        LogManager.WriteLog((DelayShotSaver) result[0]);
                        DelayShot((DelayShotSaver) result[0]);
                        break;
                }
                // Removing the handled head lets the next result, which has the same or a later
                // iteration, be checked.
                result.Remove(result[0]);
            }
        }
        
        protected virtual IEnumerator TargetShot(TargetShotSaver saver) {
            yield return null;
        }
        protected virtual IEnumerator HexShot(HexShotSaver hexSaver) {
            yield return null;
        }
        /// <summary>
        /// Only overrides handle delay results; reaching this base version is logged as an error.
        /// </summary>
        protected virtual void DelayShot(DelayShotSaver saver)  {
            Debug.LogError("DelayShotSaver пришел не для станции?!");
        }

        #endregion

        #region Transform actions

        public IEnumerator RotateTo() {
            // Nothing happens when no move is pending.
            if (!changedMoveCell.Equals(_cell)) {

                Vector3 startDir = transform.forward;
                // The look direction runs from the target cell back to the current cell.
                Vector3 endDir = -changedMoveCell.position + _cell.position;
                Vector3 upDir = transform.up;

                float allTime = 2;
                float nowTime = 0;
    
                while(nowTime < allTime) { 
                    // Blends from the starting rotation to the final one over two seconds of frame
                    // time.
                    transform.rotation = Quaternion.Lerp(Quaternion.LookRotation(startDir, upDir), Quaternion.LookRotation(endDir, upDir), nowTime / allTime);

                    yield return null;
                    nowTime += Time.deltaTime;
                }

                // The loop stops before the blend factor reaches 1, so the final rotation is set
                // exactly here.
                transform.rotation = Quaternion.LookRotation(endDir, upDir); //задал еще раз чтобы не рассчитывал заново
            }
        }
        public virtual IEnumerator MoveTo() {
            if (changedMoveCell == null) {
                Debug.Log("changed is null");
                yield break;
            }
            if (_cell == null) {
                Debug.Log("cell is null");
                yield break;
            }
            if (!changedMoveCell.Equals(_cell)) {
                Vector3 target = changedMoveCell.position;
                // Height 400 matches the elevation InitCell gives non-station bodies.
                target.y = 400;
                int pathLength =  HexMapEditor.Current.GetDistance(_cell, changedMoveCell);
                while(!PhaseManager.Current.endActionsPhase && Vector3.Distance(transform.position, target)!= 0) {
                    
                    // The iteration time cancels, so each step moves pathLength /
                    // maxIterationsCount units. For example, a 3-cell path with 10 iterations
                    // moves 0.3 units per fixed-timestep wait.
                    transform.position = Vector3.MoveTowards(transform.position, target, PhaseManager.Current.iterationTime * pathLength / (PhaseManager.Current._maxIterationsCount * PhaseManager.Current.iterationTime));
                    vector = transform.position;

                    yield return new WaitForSeconds(Time.fixedDeltaTime);
                }
                // Runs even if the phase ended early, so the body snaps to the target and the move
                // is committed.
                EndMove(target);
            }
        }
        protected virtual void EndMove(Vector3 target) { 
            transform.position = target;
            vector = transform.position;
            // Committing the cell and clearing the pending one makes changedMoveCell report no
            // move.
            _cell = changedMoveCell;
            _changedMoveCell = null;
        }

        /// <summary>
        /// Requires material to be assigned first; bodies without a mesh override this.
        /// </summary>
        protected virtual void MakeVisibleAtTheBeginning(bool visible) {
            if (!visible) {
                material.color = new Color(1f, 1f, 1f, 0f);
            } else {
                material.color = Color.white;
            }
            _visible = visible;
        }

        /// <summary>
        /// Flips visibility. A visible body fades out by 0.1 alpha every 0.1 s, and a hidden one
        /// fades in the same way, so a full fade takes about a second.
        /// </summary>
        public virtual IEnumerator Attenuation() {

            if (_visible)
            {
                while (material.color.a > 0)
                {
                    material.color = new Color(1f, 1f, 1f, material.color.a - 0.1f);
                    yield return new WaitForSeconds(0.1f);
                }
            }
            else
            {
                while (material.color.a < 1f)
                {
                    material.color = new Color(1f, 1f, 1f, material.color.a + 0.1f);
                    yield return new WaitForSeconds(0.1f);
                }
            }
            try {
                // The body becomes clickable when it is turning visible. A NullReferenceException
                // from a missing Button is ignored.
                GetComponent<UnityEngine.UI.Button>().interactable = !_visible;
            }
            catch(NullReferenceException) {
            }
            _visible = !_visible;
        }
        public virtual IEnumerator Destroy(Results.DestructionSaver saver) {
            // Waits for the destruction particles before the body is removed from the battle
            // manager.
            yield return StartCoroutine(ParticleController.Current.PlayParticles(this, saver));
            
            BattleManager.Current.DestroyObject(this);
            
            // Phantom and collapsar bodies also get their visibility flipped.
            if(type==ECreatableObjects.phantom || type == ECreatableObjects.collaps) {
                StartCoroutine(Attenuation());
            }
            gameObject.SetActive(false);

            yield return null;
        }

        #endregion

        #region Init
        public virtual void Init(DataStorage ds) {
            // Reuses the current visibility flag.
            Init(ds, _visible);
        }
        public virtual void Init(DataStorage ds, bool isVisible) {
            // Reads the type and then the id, each as an Int32, in that order.
            _type = (ECreatableObjects)ds.ReadInt32();
            _id = ds.ReadInt32();
        }

        protected void InitCell(DataStorage ds, bool withChangeMoveCell) {
            HexCoordinates coord = new HexCoordinates();
            coord.ReadFromDs(ds);
            // The cell may be null if the coordinate matches none.
            _cell = HexGrid.GetCellByCoord(coord);
            try {
                // Stations sit at 300 and every other body at 400. With a null cell, the exception
                // is logged and the position is left unchanged.
                int elevation = type == ECreatableObjects.station ? 300 : 400;
                transform.position = new Vector3(_cell.position.x, elevation, _cell.position.z);
            } catch (NullReferenceException exc) {
                Debug.Log("Cell is: "+coord + ". Exception: " + exc);
            }
            vector = transform.position;
            // When requested, a second coordinate immediately after the first gives the pending
            // move cell.
            if (withChangeMoveCell)
            {
                coord.ReadFromDs(ds);
                _changedMoveCell = HexGrid.GetCellByCoord(coord);
            }
        }

        /// <summary>
        /// Adds the shared collision track. Callers guard this with a null check so the playlist is
        /// not filled twice, and subclasses add their own tracks afterwards.
        /// </summary>
        protected void InitSoundController()
        {
            soundController = GetComponent<SoundController>();
            soundController.AddTrackToPlaylist(SoundsContainer.Current.GetTrack(SoundsContainer.TrackNames.collision));
        }
        #endregion

        #region Start rotation
        public void SetStartRotation() {
            // Stations keep their existing rotation.
            if (type == ECreatableObjects.station)
                return;

            HexCell randomShiftedCell = BattleManager.Current.hexGrid.GetMinRing().GetRandomCellofRandomChunk();

            // Faces the body along the line from a random cell of the minimum ring to its own
            // cell.
            Vector3 forward = -randomShiftedCell.position + _cell.position;
            Vector3 up = transform.up;

            transform.rotation = Quaternion.LookRotation(forward, up);
        }
        #endregion

    }
}
