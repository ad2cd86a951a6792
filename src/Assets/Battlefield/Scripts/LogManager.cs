/*
 * Turns battle result records into one-line rich-text messages and posts them to the battle chat.
 * Each WriteLog overload looks up the bodies involved by ID through BattleManager.Current. It
 * wraps each body's name in a color tag from GetBodyColor and joins the names with localized
 * phrases from DontDestroy.GetLoc. The tags pass through the static ownerColor and targetColor
 * fields, which each overload overwrites right before building its message.
 */
using Assets.Battlefield.Scripts.Bodies;
using Assets.Battlefield.Scripts.Manager;
using Assets.Battlefield.Scripts.Results;
using Assets.Battlefield.Scripts.Results.Impls;
using UnityEngine;

namespace Assets.Battlefield.Scripts
{
    public static class LogManager
    {
        /// <summary>
        /// Shared colors with alpha 64 out of 255, so each is about a quarter opaque.
        /// </summary>
        public static Color32 greenColor = new Color32(0, 255, 0, 64);
        public static Color32 redColor = new Color32(255, 0, 0, 64);
        public static Color32 whiteColor = new Color32(255, 255, 255, 64);
        public static Color32 blueColor = new Color32(0, 0, 255, 64);
        
        /// <summary>
        /// Scratch storage for the current message's tags; each WriteLog sets them just before use,
        /// so no value carries meaning between calls.
        /// </summary>
        private static string ownerColor;
        private static string targetColor;
         /// <summary>
         /// Returns an opening Unity rich-text color tag: gray for null, and blue, red or green for
         /// a ship by its ally state. Non-ships and any unlisted ally state get white. Callers must
         /// close the tag with &lt;/color&gt;.
         /// </summary>
         private static string GetBodyColor(PhysicalBody body)
         {
             if (body == null)
             {
                 return "<color=gray>";
             }
             if (body.type == ECreatableObjects.ship)
             {
                 // The cast relies on type == ship meaning the body really is a Ship; otherwise it
                 // throws InvalidCastException.
                 Ship ship = (Ship)body;
                 switch (ship.allyState)
                 {
                     case AllyState.our: return "<color=blue>";
                     case AllyState.enemy: return "<color=red>";
                     case AllyState.friend: return "<color=green>";
                 }
             }
             return"<color=white>";
         }

         public static void SendMessage(string text)
         {
             // Every log line goes through the chat, passing "Log" and "BattleLog" as the first
             // and third arguments.
             BattleManager.Current.chat.MessageGain("Log", text, "BattleLog");
         }

         public static void WriteLog(TargetShotSaver result)
         {
             // If either lookup gives null, the .name access throws NullReferenceException. The
             // catch turns that into a debug line, so no chat message is sent.
             try
             {
                 var owner = BattleManager.Current.GetObject(result.ownerID);
                 
                 var target = BattleManager.Current.GetObject(result.target);
                 ownerColor = GetBodyColor(owner);
                targetColor = GetBodyColor(target);
                // Example: damage 25 from our ship at an enemy gives
                // "<color=blue>OwnerName</color> phrase 25 phrase <color=red>TargetName</color>".
                SendMessage(ownerColor + owner.name + "</color> " + DontDestroy.GetLoc(340) + " " + result.damage + " " + DontDestroy.GetLoc(341) + " " + targetColor + target.name + "</color>");

             }
             catch (System.NullReferenceException)
             {
                 Debug.Log("TargetShot saver. Something is null");
             }
         }

         public static void WriteLog(HexShotSaver result)
         {
             // Unlike the shot and collision overloads, nothing here catches a null owner;
             // owner.name would throw to the caller.
             var owner = BattleManager.Current.GetObject(result.ownerID);
             ownerColor = GetBodyColor(owner);

             // The cell coordinates are joined by string concatenation, so their ToString form
             // appears in the message.
             SendMessage(ownerColor + owner.name + "</color> " + DontDestroy.GetLoc(205) + " " + result.cell.coordinates);

         }
         public static void WriteLog(DestructionSaver result)
         {
             var owner = BattleManager.Current.GetObject(result.ownerID);
             ownerColor = GetBodyColor(owner);

             // isModule chooses which of two localized phrases follows the name.
             SendMessage(ownerColor + owner.name + "</color> " + DontDestroy.GetLoc(result.isModule ? 342 : 198));

         }
         public static void WriteLog(CollisionSaver result)
         {
             try
             {
                 var owner = BattleManager.Current.GetObject(result.ownerID);
                 var enemy = BattleManager.Current.GetObject(result.enemyId);

                 ownerColor = GetBodyColor(owner);
                 targetColor = GetBodyColor(enemy);

                 SendMessage(ownerColor + owner.name + "</color> " + DontDestroy.GetLoc(199) + " " + targetColor + enemy.name + " </color>");

             }
             catch (System.NullReferenceException)
             {
                 Debug.Log("Collision saver. Something is null");
             }
         }
         public static void WriteLog(EscapingSaver result)
         {
             var owner = BattleManager.Current.GetObject(result.ownerID);
             ownerColor = GetBodyColor(owner);

             SendMessage(ownerColor + owner.name + "</color> " + DontDestroy.GetLoc(200));

         }
         public static void WriteLog(DisappearingSaver result)
         {
             var owner = BattleManager.Current.GetObject(result.ownerID);
             ownerColor = GetBodyColor(owner);

             // The phrase depends on the owner's visible flag at the moment of logging, not on
             // anything stored in the saver.
             SendMessage(ownerColor + owner.name + "</color> " + DontDestroy.GetLoc(owner.visible ? 202 : 201));

         }
         public static void WriteLog(DelayShotSaver result)
         {
             var owner = BattleManager.Current.GetObject(result.ownerID);
             ownerColor = GetBodyColor(owner);

             // delay chooses which of two localized phrases follows the name.
             SendMessage(ownerColor + owner.name + "</color> " + DontDestroy.GetLoc(result.delay ? 513 : 514));

         }
    }
}
