/*
 * Directional light component holding diffuse and specular colors and a direction; the shorter
 * constructors default specular to white and direction to Vector3.Forward.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using System.Xml.Linq;

namespace CaldaTra.Engine.Lights
{
	public class SDirectionalLight : ComponentBase
	{
		public Color DiffuseColor { get; set; }
		public Color SpecularColor { get; set; }
		public Vector3 LightDirection { get; set; }

		public Vector3 WorldForward { get; set; }

		/// <summary>
		/// Leaves both colors as transparent black and both vectors as zero.
		/// </summary>
		public SDirectionalLight(ISystemProvider systemProvider)
			: base(systemProvider) { }

		public SDirectionalLight(Color DiffuseColor, ISystemProvider systemProvider)
			: this(DiffuseColor, Color.White, systemProvider) { }

		public SDirectionalLight(Color DiffuseColor, Color SpecularColor, ISystemProvider systemProvider)
			: this(DiffuseColor, SpecularColor, Vector3.Forward, systemProvider) { }
		public SDirectionalLight(Color DiffuseColor, Color SpecularColor, Vector3 LightDirection, ISystemProvider systemProvider)
			: base(systemProvider)
		{
			this.DiffuseColor = DiffuseColor;
			this.SpecularColor = SpecularColor;
			this.LightDirection = LightDirection;

			// Starts as a copy of LightDirection; Vector3 is a value type, so changing either
			// property later leaves the other unchanged.
			WorldForward = new Vector3(LightDirection.X, LightDirection.Y, LightDirection.Z);
		}
	}
}
