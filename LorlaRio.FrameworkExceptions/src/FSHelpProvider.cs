/*
 * Maps WinForms controls to help topics and opens help when a mapped control raises HelpRequested.
 * SetHelpTopic adds, replaces or removes a mapping and subscribes or unsubscribes the handler, so
 * each mapped control holds one subscription. The handler looks up the topic and passes it to
 * ShowHelp.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using LorlaRio.FrameworkExceptions.Util;

namespace LorlaRio.FrameworkExceptions
{
   public class FSHelpProvider
   {
      private Dictionary<Control, IHelpTopic> controlTopics = new Dictionary<Control, IHelpTopic>();

      public FSHelpProvider()
      {

      }

      public void SetHelpTopic(Control ctrl, IHelpTopic helpTopic)
      {
         if (helpTopic == null)
         {
            // Unsubscribes only when a mapping existed, so clearing an unmapped control does
            // nothing.
            if (controlTopics.Remove(ctrl))
            {
               ctrl.HelpRequested -= OnHelpRequested;
            }
         }
         else
         {
            if (controlTopics.ContainsKey(ctrl))
            {
               // dictionary will change the value in the entry without needing a 
               // remove and add call
               controlTopics[ctrl] = helpTopic;
            }
            else
            {
               controlTopics.Add(ctrl, helpTopic);
               ctrl.HelpRequested += OnHelpRequested;
            }
         }
      }

      private void OnHelpRequested(object sender, HelpEventArgs hlpevent)
      {
         if (hlpevent.Handled)
         {
            return;
         }

         var ctrl = sender as Control;
         if (ctrl == null)
         {
            return;
         }

         IHelpTopic topic;
         if (!controlTopics.TryGetValue(ctrl, out topic))
         {
            return;
         }

         // Set only when a topic is found; other controls leave the event to other handlers.
         hlpevent.Handled = true;
         ShowHelp(ctrl, topic);
      }

      /// <summary>
      /// Shows the help defined by <paramref name="ctrl"/> with the assigned <paramref name="topic"/>.
      /// </summary>
      public void ShowHelp(Control ctrl, IHelpTopic topic)
      {
         // Only HelpTopic instances are opened; other IHelpTopic implementations are ignored.
         if (topic is HelpTopic internalTopic)
         {
            FSDocsUtil.OpenOnlineHelp(internalTopic);
         }
      }
   }
}
