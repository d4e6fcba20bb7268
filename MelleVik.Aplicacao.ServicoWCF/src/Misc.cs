/*
 * Byte helpers: IndexOf finds a byte sequence inside a byte array from a start position, and
 * ToByteArray reads a stream to its end into a new array.
 */
using System;
using System.Linq;
using System.IO;

namespace MelleVik.Aplicacao.ServicoWCF
{
    public static class Misc
    {
        /// <summary>
        /// Busca pela 1º ocorrência do parâmetro searchFor na array searchWithin a partir da posição indicada
        /// </summary>
        public static int IndexOf(byte[] searchWithin, byte[] serachFor, int startIndex)
        {
            int serachForIndex = 0;

            // Jumps to each occurrence of the first pattern byte and compares forward, restarting
            // after the current start on a mismatch. Searching {1,2} in {1,1,2} from 0 fails at
            // start 0, restarts at 1 and returns 1. An empty pattern throws
            // IndexOutOfRangeException here.
            int index = Array.IndexOf(searchWithin, serachFor[0], startIndex);
            if (index == -1)
                return -1;
            for (; index + serachForIndex < searchWithin.Length; )
            {
                if (searchWithin[index + serachForIndex] == serachFor[serachForIndex])
                {
                    serachForIndex++;

                    if (serachForIndex == serachFor.Length)
                    {
                        return index;
                    }
                }
                else
                {
                    index = Array.IndexOf(searchWithin, serachFor[0], index + 1);
                    if (index == -1)
                        return -1;
                    serachForIndex = 0;
                }
            }

            // Reached when a partial match runs into the end of the array.
            return -1;
        }

        public static byte[] ToByteArray(Stream stream)
        {
            // Reads 32768-byte chunks from the stream's current position until Read returns 0; the
            // stream is neither rewound nor closed.
            var buffer = new byte[32768];

            using (var memoryStream = new MemoryStream())
            {
                int bytesRead;
                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    memoryStream.Write(buffer, 0, bytesRead);
                }

                return memoryStream.ToArray();
            }
        }
    }
}
