/*
 * Gives the subsystems a common base: virtual Initialize, Uninitialize and Process methods that
 * return Error codes, a static Trace that filters entries by the shared tokenizer's TraceFilter
 * bits and passes each formatted line to its WriteToTrace, and percentage progress helpers. The
 * tokenizer reference is static, so the last Initialize call sets it for every instance. Trace
 * drops everything until some call has stored a non-null tokenizer.
 */
using System;
using System.Text;

namespace Tokenizer
{
    public class Base
    {
        protected Error m_nLastError;
        protected String m_sLastError;
        /// <summary>
        /// Static, so every Base-derived object and the static Trace share it; setting it through
        /// any instance changes it for all of them.
        /// </summary>
        public static Tokenizer m_Tokenizer;

        protected Tokenizer Tokenizer
        {
            set { m_Tokenizer = value; }
            get { return m_Tokenizer; }
        }

        public virtual Error Initialize(Tokenizer tok)
        {
            // The argument is stored before the null check, so a null call clears the shared
            // reference and turns Trace off.
            m_Tokenizer = tok;

            if (m_Tokenizer == null) { return Error.InvalidData;  }
            return Error.Ok;
        }
        public virtual Error Uninitialize() { return Error.Ok; }

        public virtual Error Process() { return Error.Ok; }

        public static void Trace(TraceType nType, String sText)
        {
            if (m_Tokenizer == null || (m_Tokenizer.TraceFilter & (ulong)nType) == 0) return;

            StringBuilder sb = new StringBuilder();
            
            sb.AppendLine();
            // The type name is upper-cased and padded to eight characters, so Error becomes
            // "ERROR" followed by three spaces.
            sb.Append(nType.ToString().ToUpper().PadRight(8));

            // The caller's name is added whenever Info or Debug is enabled in the filter, whatever
            // the type of this entry.
            if ((m_Tokenizer.TraceFilter & (ulong)TraceType.Info) != 0 ||
                (m_Tokenizer.TraceFilter & (ulong)TraceType.Debug) != 0)
            {
                String sFullName = System.Environment.StackTrace;
                String sMethodName = "Unknown";
                // The 20 added here is the length of "Tokenizer.Base.Trace", so iStart points just
                // past that frame name; a name that is not found gives 19.
                int iStart = sFullName.IndexOf("Tokenizer.Base.Trace") + 20;
                if(iStart > 19)
                {
                    // Skips past the next "at " to the start of the caller's frame, whose text
                    // then runs to the end of its line or up to any " in" file suffix.
                    iStart += sFullName.Substring(iStart).IndexOf("at") + 3;
                    sMethodName = sFullName.Substring(iStart).Split('\r', '\n')[0];
                    if (sMethodName.IndexOf(" in") != -1)
                    {
                        sMethodName = sMethodName.Substring(0, sMethodName.IndexOf(" in"));
                    }
                }

                sb.Append(sMethodName);
            }

            sb.Append(" - ");

            sb.Append(sText);

            m_Tokenizer.WriteToTrace(sb);
        }


        //-----------------------------------------------------------------------------------------
        //Bit utilities
        public uint  [] BITS  = new uint[32] {  0x00000001, 0x00000002, 0x00000004, 0x00000008,
                                         0x00000010, 0x00000020, 0x00000040, 0x00000080,
                                         0x00000100, 0x00000200, 0x00000400, 0x00000800,
                                         0x00001000, 0x00002000, 0x00004000, 0x00008000,
                                         0x00010000, 0x00020000, 0x00040000, 0x00080000,
                                         0x00100000, 0x00200000, 0x00400000, 0x00800000,
                                         0x01000000, 0x02000000, 0x04000000, 0x08000000,
                                         0x10000000, 0x20000000, 0x40000000, 0x80000000 };

        
        //-----------------------------------------------------------------------------------------
        //Progress utilities
        private float   m_fTotal;
        private int     m_iInterval;
        private int     m_iLastPct;
        /// <summary>
        /// Must run before IsIntervalExceeded and GetProgressString. A total of zero makes their
        /// float ratio infinite or NaN instead of throwing.
        /// </summary>
        protected void SetProgressParms(float fTotal, int iInterval)
        {
            m_iLastPct = 0;
            m_fTotal = fTotal;
            m_iInterval = iInterval;
        }
        protected bool IsIntervalExceeded(float fCurrent)
        {
            float fPct = fCurrent / m_fTotal;
            int iPct = (int)(fPct * 100);
            // The step is measured from the last reported percentage, not from multiples of the
            // interval. With total 200 and interval 10, current 25 gives 12% and reports, 40 gives
            // 20% and does not, and 45 gives 22% and reports.
            if (iPct >= m_iLastPct + m_iInterval)
            {
                m_iLastPct = iPct;
                return true;
            }

            return false;
        }
        protected String GetProgressString(float fCurrent)
        {
            float fPct = fCurrent / m_fTotal;
            int iPct = (int)(fPct * 100);
            // Computes the same truncated percentage without changing m_iLastPct, so 50 of 200
            // gives "Complete: 25%".
            return "Complete: " + iPct.ToString() + "%";
        }
    }

}
