/*
 * Creating an AntiJIT makes a throwaway PropertySystem build metadata for int and Matrix, and also
 * constructs PropertyMetadata<Matrix> directly, so those generic forms are instantiated when this
 * constructor runs.
 */
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;

namespace CaldaTra
{
    //This class exists to allow the JIT compiler to recognize the need for compiling generic PropertyMetadata.
    public class AntiJIT 
    {
        private PropertyMetadata<Matrix> m;

        public AntiJIT()
        {
            PropertySystem ps = new PropertySystem();

            ps.ConstructPropertyMetadata(typeof(int), "", "", "", 1, true, string.Empty, false, 1);
            // Passes the default value cast to object; the next line passes the Matrix itself and
            // overwrites the field.
            m = new PropertyMetadata<Matrix>("m", "", "", 2, false, string.Empty, false, (object)Matrix.Identity);
            m = new PropertyMetadata<Matrix>("m", "", "", 2, false, string.Empty, false, Matrix.Identity);
            ps.ConstructPropertyMetadata(typeof(Matrix), "", "", "", 2, true, string.Empty, false, new Matrix(1.0f,1.0f,1.0f,1.0f,1.0f,1.0f,1.0f,1.0f,1.0f,1.0f,1.0f,1.0f,1.0f,1.0f,1.0f,1.0f));
        }
    }
}
