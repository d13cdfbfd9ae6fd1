/*
 * Holds one vertex attribute array in unmanaged memory, along with what is needed to bind it: Size
 * in floats, Dimension components per vertex, GLSIndex as the shader attribute name, and ID with
 * Generated for the GL handle.
 */
using System;

namespace GLRendering.GLComponents
{
    public unsafe class GLBuffer
    {
        private int iD;

        public bool Generated
        {
            get { return generated; }
            set { generated = value; }
        }
        private bool generated = false;
        public int ID
        {
            get { return iD; }
            set { iD = value; }
        }
        private int size;
        /// <summary>
        /// Starts true so a new buffer counts as changed.
        /// </summary>
        private bool isDirty = true;

        public bool IsDirty
        {
            get { return isDirty; }
            set
            {
                isDirty = value;
            }
        }

        public int Size
        {
            get { return size; }
            set { size = value; }
        }


        private int dimension; //i vertici per gli elementi che ho nel buffer es (xyz) (uv)
        public int Dimension
        {
            get { return dimension; }
            set { dimension = value; }
        }

        private string gLSIndex;
        public string GLSIndex
        {
            get { return gLSIndex; }
            set { gLSIndex = value; }
        }

        public GLBuffer(int Dimension, string GLSIndex)
        {
            dimension = Dimension;
            gLSIndex = GLSIndex;
        }

        private float* buffer;
        public float* Buffer
        {
            get
            {
                return buffer;
            }
            set
            {
                // Assigning a new pointer marks the buffer dirty, but writing through the pointer
                // does not, so code that writes the data sets IsDirty itself.
                buffer = value;
                isDirty = true;
            }
        }
    }
}
