/*
 * Gathers the active ship's planned actions for one turn and turns them into a queue of GameAction
 * objects. Move, biochip and shot actions are stored only while no escape is set, and setting an
 * escape drops them along with the end-turn action. Setting endTurn builds the queue in a fixed
 * order (escape, biochip, move, shots, end turn) and then clears every stored action, so the queue
 * holds the only references. Removing shots refunds each removed shot's weapon to the active ship
 * through ReturnShoots.
 */
using System.Collections.Generic;
using Assets.Battlefield.Scripts.Actions.Models;
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Manager;
using BattleGrid;
using GServer.Containers;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Actions
{
    public class ActionsStruct
    {
        private MoveAction _moveAction;
        private UseBiochipAction _bioAction;
        private EndTurnAction _endTurnAction;
        private EscapingAction _escapingAction;
        private readonly List<ShootAction> _shots = new List<ShootAction>();
        public Queue<GameAction> queue = new Queue<GameAction>();

        public ActionsStruct() { }

        /// <summary>
        /// While an escape is pending, the move and biochip setters and AddNewShot ignore new
        /// values.
        /// </summary>
        public bool canChangeAction { get { return _escapingAction == null; } }
        public MoveAction moveAction { set { if (canChangeAction)_moveAction = value; } }
        public UseBiochipAction bioAction { set { if (canChangeAction)_bioAction = value; } }
        public EscapingAction escapingAction
        {
            set
            {
                _escapingAction = value;
                ClearActions(false);
                _endTurnAction = null;
            }
        }

        public EndTurnAction endTurn
        {
            set
            {
                _endTurnAction = value;
                SetActionsQueue();
            }
        }

        public void DeleteShotsInCell(HexCell cell)
        {
            // Walks backwards so removing an entry does not shift one not yet visited: with
            // matches at 0 and 1, index 1 is removed first and index 0 is still valid.
            for (int i = _shots.Count - 1; i >= 0; i--)
            {
                if (_shots[i].shotToCell.Equals(cell.coordinates))
                {
                    BattleManager.Current.activeShip.ReturnShoots(_shots[i].weaponToShot);
                    _shots.Remove(_shots[i]);
                }
            }
        }

        public void DeleteShotsInModuleInShip(Ship ship, int moduleIndex)
        {
            for (int i = _shots.Count - 1; i >= 0; i--)
            {
                // Uses whatever body stands in the target cell now, so a shot counts as aimed at
                // the ship only while that ship occupies the cell.
                var body = BattleManager.Current.GetObjectInCell(HexGrid.GetCellByCoord(_shots[i].shotToCell));
                if (body.id == ship.id && _shots[i].shotToModuleIndex == moduleIndex)
                {
                    BattleManager.Current.activeShip.ReturnShoots(_shots[i].weaponToShot);
                    _shots.Remove(_shots[i]);
                }
            }
        }

        public void AddNewShot(ShootAction shot)
        {
            if (canChangeAction) _shots.Add(shot);
        }

        public void SetActionsQueue()
        {
            queue.Clear();
            if (_escapingAction != null)
            {
                // Clearing before the adds below means a queue with an escape holds just the
                // escape and the end turn.
                ClearActions(false);
                queue.Enqueue(_escapingAction);
            }
            if (_bioAction != null) queue.Enqueue(_bioAction);
            if (_moveAction != null) queue.Enqueue(_moveAction);
            for (int i = 0; i < _shots.Count; i++)
            {
                queue.Enqueue(_shots[i]);
            }
            queue.Enqueue(_endTurnAction);
            ClearActions(true);
        }

        private void ClearActions(bool all)
        {
            _bioAction = null;
            _moveAction = null;
            _shots.Clear();
            if (all)
            {
                _escapingAction = null;
                _endTurnAction = null;
            }
        }
    }
}
