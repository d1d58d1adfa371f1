/*
 * Exception whose message is the given reason and which also carries a center id, read back
 * through CenterId.
 */
using System;

namespace Mitenia2
{
	/// <summary>
	/// Summary description for Mitenia2Exception.
	/// </summary>
	public class Mitenia2Exception : Exception
	{
        private int centerId = 0;
        public int CenterId { get { return this.centerId; } }

        public Mitenia2Exception(string reason, int centerId) : base(reason) 
        {
            this.centerId = centerId;
        }
	}
}
