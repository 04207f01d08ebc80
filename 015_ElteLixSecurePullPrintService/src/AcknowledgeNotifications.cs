namespace ElteLix.SecurePullPrint.Service
{
   #region Using Directives

   using System;
   using System.Runtime.Serialization;

   #endregion


   /// <summary>
   /// Used with acknowledge notification method to dismiss notifications from the thick clients (AMC, etc.)
   /// </summary>
   [DataContract]
   public class AcknowledgeNotifications
   {
      /// <summary>
      /// UTC time of most recent message.
      /// </summary>
      [DataMember]
      public DateTime UtcTime { get; set; }

      /// <summary>
      /// Constructor.
      /// </summary>
      public AcknowledgeNotifications()
      {
      }
   }
}
