/*
 * Holds a family instance's position, orientation vectors and a derived normal.
 */
using Autodesk.Revit.DB;

namespace BelviLix.Plugins.Revit
{
	public class RevitFamilyInstanceLocation
	{
		public RevitFamilyInstanceLocation( XYZ location, XYZ facingOrientation, XYZ handOrientation )
		{
			Location = location;
			FacingOrientation = facingOrientation;
			HandOrientation = handOrientation;
			// Normal is hand × facing, set only here: hand (1,0,0) and facing (0,1,0) give
			// (0,0,1); later setters leave it unchanged.
			Normal = HandOrientation.CrossProduct( FacingOrientation );
		}

		public XYZ Location { get; set; }
		public XYZ FacingOrientation { get; set; }
		public XYZ HandOrientation { get; set; }
		public XYZ Normal { get; set; }
	}
}
