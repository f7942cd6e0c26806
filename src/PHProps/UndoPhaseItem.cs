/*
 * Records a phase and a copy of its area list for undo. The constructor copies the area
 * references; AddPhasePropTo restores the phase's areas from that copy and adds the phase once,
 * while RemovePhasePropFrom drops the whole phase if the copy held one area, otherwise only the
 * current area.
 */
using System;
using System.Collections;

namespace Calvetix.XB.Epma.Data.PHProps
{
    public class UndoPhaseItem
    {
        public PhaseProp Phase;
        public ArrayList Areas;
        public PhaseAreaProp CurrentArea;

        public UndoPhaseItem(PhaseProp p, PhaseAreaProp ctArea)
        {
            Phase = p;
            CurrentArea = ctArea;
            Areas = new ArrayList();
            foreach (PhaseAreaProp area in Phase.AreaList)
            {
                Areas.Add(area);
            }
        }

        public PhaseProp AddPhasePropTo(Calvetix.XB.Epma.Base.PropsList list)
        {
            Phase.AreaList.Clear();

            foreach (PhaseAreaProp area in Areas)
            {
                Phase.AreaList.Add(area);
            }

            // The Contains check keeps the phase from being added twice.
            if (!((IList)list).Contains(Phase))
            {
                list.Add(Phase);
            }
            return Phase;
        }

        public PhaseProp RemovePhasePropFrom(Calvetix.XB.Epma.Base.PropsList list)
        {
            if (Areas.Count == 1)
            {
                if (((IList)list).Contains(Phase))
                {
                    list.Remove(Phase);
                }
                // Null signals that the phase itself left the list.
                return null;
            }
            else
            {
                if (((IList)Phase.AreaList).Contains(CurrentArea))
                {
                    Phase.AreaList.Remove(CurrentArea);
                }
                return Phase;
            }
        }
    }
}
