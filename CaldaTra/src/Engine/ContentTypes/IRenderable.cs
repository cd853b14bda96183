/*
 * Content that holds a list of draw commands and updates its matrices from a world transform and
 * the game time.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Graphics;

namespace CaldaTra.Engine.ContentTypes;

public interface IRenderable
{
    List<DrawCommandBase> DrawCommands { get; }

    int NumberDrawCommands { get; }

    void UpdateMatrices(Matrix WorldTransform, GameTime gameTime);
}
