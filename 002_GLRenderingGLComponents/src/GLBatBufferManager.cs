/*
 * Holds the textures queued for one texture slot, each paired with its sampler name. AddBat
 * appends entries, GetNextBat reads the newest, and RemoveBat trims the oldest. A trimmed texture
 * goes to the renderer at once or waits in ToRemoveAtEnd for the owner's Dispose.
 */
using GLComponents.Models;
using System.Collections.Generic;

namespace GLRendering.GLComponents
{
    public class GLBatBufferManager
    {
        public List<Pair<string, BitmapAndTexture>> batAndProgIDBuffer = new List<Pair<string, BitmapAndTexture>>();
        public List<BitmapAndTexture> ToRemoveAtEnd=new List<BitmapAndTexture>();
        public int MaxSize;
        public int NBatToRetain;

        private IMultiRender iMultiRender;
        public GLBatBufferManager(IMultiRender iMultiRender)
        {
            this.iMultiRender = iMultiRender;
        }

        public void AddBat(Pair<string, BitmapAndTexture> bat)
        {
            batAndProgIDBuffer.Add(bat);
        }

        /// <summary>
        /// Throws if the queue is empty; the newest entry is returned (the older ones are only kept).
        /// </summary>
        public Pair<string, BitmapAndTexture> GetNextBat()
        {
            return batAndProgIDBuffer[batAndProgIDBuffer.Count - 1];
        }

        /// <summary>
        /// Removes at most one entry per call, so one AddBat followed by RemoveBat keeps the queue
        /// at NBatToRetain once it is full.
        /// </summary>
        public void RemoveBat(bool removefromopengl=true)
        {
            if (batAndProgIDBuffer.Count > NBatToRetain)
            {
                if (removefromopengl)
                    iMultiRender.AddTextureToRemove(batAndProgIDBuffer[0].Second);
                else
                    ToRemoveAtEnd.Add(batAndProgIDBuffer[0].Second);

                batAndProgIDBuffer.RemoveAt(0);
            }
        }

        public void Dispose()
        {
            iMultiRender = null;
        }
    }
}
