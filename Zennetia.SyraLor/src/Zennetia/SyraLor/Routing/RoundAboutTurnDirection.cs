namespace Zennetia.SyraLor.Routing
{
	/// <summary>
	/// The turn direction taken at a roundabout.
	/// </summary>
	public enum RoundAboutTurnDirection
      : int
   {
      /// <summary>
      /// The left.
      /// </summary>
      Left = 0x01,
      
      /// <summary>
      /// The right.
      /// </summary>
      Right = 0x02,
      
      /// <summary>
      /// No turn direction.
      /// </summary>
      None = 0x04,

      /// <summary>
      /// The U-Turn.
      /// </summary>
      UTurn = 0x08,

   	};
}
