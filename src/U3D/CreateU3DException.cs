/*
 * Wraps an integer result code in an exception; it is set at construction and read-only
 * afterwards.
 */
using System;

namespace Mirilix.WelvoDor.U3D
{
    internal class CreateU3DException : Exception
    {
        int m_iResult;
        internal CreateU3DException(int result)
        {
            m_iResult = result;
        }
        internal int Result
        {
            get { return m_iResult; }
        }
    }
}
