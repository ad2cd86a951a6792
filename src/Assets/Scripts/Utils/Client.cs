/*
 * Drives the client side of a battle over TcpConnection. StartHost registers one handler per
 * response type and then connects, and every connect or reconnect ends by sending a Connected
 * request. Handlers parse message bodies with DataStorage and pass the results to BattleManager,
 * PhaseManager and GameResults. The public methods turn player actions, leaving a battle and
 * ending the game into outgoing requests.
 */
using System.Collections;
using GServer.Containers;
using UnityEngine;
using System;

using Assets.Battlefield.Scripts;
using Assets.Battlefield.Scripts.Actions;
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Connection;
using Assets.Battlefield.Scripts.Manager;
using GameResults = Assets.Battlefield.Scripts.Manager.GameResults;
using Assets.Battlefield.Scripts.Results;
using Assets.Battlefield.Scripts.Structs;


public class Client : AutoSingletonBehaviour<Client>
{
    Coroutine tcpConnection;

    public void StartHost()
    {
       Debug.Log("Connect to ip: " + Globals.ip + ", port:" + Globals.port);
        InitialazeHost();
        StartCoroutine(Reconnect());
    }

    /// <summary>
    /// Requests and responses are numbered separately: 11110 means Connected when sent but
    /// StartGameInfo when received, and 11116 is Ping in both directions.
    /// </summary>
    private enum RequestTypes
    {
        Connected = 11110,
        ActionRecieved = 11111,
        LeaveTheBattle = 11112,
        EndActionsPhase = 11113,
        Recieved = 11114,
        GameEnded = 11115,
        Ping = 11116
    }

    private enum ResponseTypes
    {
        Ships = 11000,
        StartGameInfo = 11110,
        AllIterationsResult = 11111,
        GameOver = 11112,
        StartTurn = 11113,
        ForceEndTurn = 11114,
        Ping = 11116
    }

    public System.Collections.IEnumerator Reconnect()
    {
        // Waits for the whole connect coroutine, including its retry loop, before sending the
        // Connected request.
        yield return StartCoroutine(TcpConnection.StartTcpConnection(Globals.ip, Convert.ToInt32(Globals.port)));
        SendStartMessage();
    }

    private void InitialazeHost()
    {
        // The map is cleared first because registering the same type twice throws.
        HandlerController.Clear();

        HandlerController.AddHandler((short)ResponseTypes.StartGameInfo,
            message =>
            {
                GameParameters gameParameters = new GameParameters();
                DataStorage data = DataStorage.CreateForRead(message.Body);
                gameParameters.ReadFromDs(data);
                BattleManager.Current.ClientInitialize(gameParameters);
                PhaseManager.Current.StartNewTurn();
            });

        HandlerController.AddHandler((short)ResponseTypes.StartTurn,
            message =>
            {
                Debug.Log("Start new turn");
                DataStorage data = DataStorage.CreateForRead(message.Body);
                int interferenceRange = data.ReadInt32();
                // This applies only with more than one ring: a positive range animates the change,
                // zero deactivates a ring, and a negative value is ignored.
                if (BattleManager.Current.hexGrid.GetRingsCount() > 1)
                {
                    if (interferenceRange > 0)
                        StartCoroutine(BattleManager.Current.TellWhatBattleFieldIsChanged(interferenceRange));
                    else if (interferenceRange == 0)
                    {
                        BattleManager.Current.hexGrid.DeactivateRing();
                    }
                }


            });

        HandlerController.AddHandler((short)ResponseTypes.Ships,
            message =>
            {
                DataStorage data = DataStorage.CreateForRead(message.Body);

                // The body holds the iteration count, then an object count that is only logged,
                // then the ships themselves.
                PhaseManager.Current._maxIterationsCount = data.ReadInt32();
                Debug.Log("Iterations count: " + PhaseManager.Current._maxIterationsCount);

                int objectsCount = data.ReadInt32();

                BattleManager.Current.ReCreateShips(data, false);

                // Replies with a Recieved request once the ships are rebuilt.
                TcpConnection.SendMessage(new Message((short) RequestTypes.Recieved));
                Debug.Log("Objects recieved: " + objectsCount);
            });

        HandlerController.AddHandler((short) ResponseTypes.ForceEndTurn,
            message =>
            {
                Debug.Log("We have't more time");
                BattleManager.Current.EndTurn();
            });

        HandlerController.AddHandler((short)ResponseTypes.AllIterationsResult,
            message =>
            {
                DataStorage data = DataStorage.CreateForRead(message.Body);
                ResultSaver result = ResultFactory.Build(data);

                Debug.Log("type: " + result.type + ", owner:" + result.ownerID + ", iteration:" + result.iteration);
                // A Final result starts the active phase on BattleManager; any other result is
                // passed to AddIterationResult.
                if (result.type == ResultSaver.ResultType.Final)
                {
                    BattleManager.Current.StartCoroutine(PhaseManager.Current.ActivePhase());
                }
                else
                {
                    BattleManager.Current.AddIterationResult(result);
                }

            });

        HandlerController.AddHandler((short) ResponseTypes.GameOver,
            message =>
            {
                // Once the flag is set, repeated GameOver messages are ignored, so the results are
                // read only once.
                if (GameResults.WinLose.gameOver)
                {
                    Debug.Log("Game over recieved. Again");
                    return;
                }
                Debug.Log("GameOver recieved");
                GameResults.WinLose.gameOver = true;

                DataStorage data = DataStorage.CreateForRead(message.Body);
                // Removes the saved room_token preference before reading the final results.
                PlayerPrefs.DeleteKey("room_token");
                GameResults.WinLose.ReadFromDs(data);
            });

        // This handler has an empty body so that Ping messages find a handler instead of making
        // InvokeHandler throw.
        HandlerController.AddHandler((short)ResponseTypes.Ping, message =>
        {
        });
    }

    void SendStartMessage()
    {
        TcpConnection.SendMessage(new Message((short) RequestTypes.Connected));
    }

    #region FOR TEST

    void Loaded()
    {

    }

    #endregion

    public void SendActions()
    {
        foreach (var shipActions in BattleManager.Current.allActions)
        {
            // Drains every ship's queue, sending one ActionRecieved message per action with that
            // action's DataStorage bytes as the body.
            while (shipActions.queue.Count > 0)
            {
                GameAction action = shipActions.queue.Peek();
                DataStorage data = DataStorage.CreateForWrite();
                shipActions.queue.Dequeue().PushToDs(data);
                TcpConnection.SendMessage(new Message((short)RequestTypes.ActionRecieved, data.Serialize()));

            }
        }
    }

    public void EndActionsPhase()
    {
        // When the game is over, ends the battle instead of starting a turn; true is passed only
        // during the first and second tutorial battles.
        if (GameResults.WinLose.gameOver)
        {
            Debug.Log("GameOver is true");
            if (Globals.currentPhase == Globals.TutorialPhase.FirstBattle || Globals.currentPhase == Globals.TutorialPhase.SecondBattle)
            {
                Debug.Log("Show tutorial end");
                BattleManager.Current.EndGame(true);
            }
            else
            {
                Debug.Log("Show battle end");
                BattleManager.Current.EndGame(false);
            }
            return;
        }
        PhaseManager.Current.StartNewTurn();
    }

    public void ShipLeave()
    {
        DataStorage data = DataStorage.CreateForWrite();
        // The body carries only the active ship's id.
        data.Push(BattleManager.Current.activeShip.id);
        TcpConnection.SendMessage(new Message((short)RequestTypes.LeaveTheBattle, data.Serialize()));
    }

    public void GameEnd()
    {
        // GameEnded is sent only on a win; in either case EndGame stops the receive loop, which
        // then closes the connection without reconnecting.
        if (GameResults.WinLose.win)
        {
            TcpConnection.SendMessage(new Message((short)RequestTypes.GameEnded));
        }
        TcpConnection.EndGame();
    }


}
