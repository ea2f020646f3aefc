/*
 * Records one firing event of a node (type, time, charge weight, deck position) and wraps a plain
 * list of such events. ToString labels an event by hole ID or node ID, then type and time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Galmevo.CommonDesign;
using Galmevo.EVLibrary;
using Galmevo.Utils;

namespace Galmevo.SPCommon
{
    public class SPFiringEvent
    {
        double _Time;
        public double Weight = 0.0;
        public BaseNode Node = null;
        public FiringEventType EventType;
        public int DeckTop;
        public int DeckBottom;
        public int DeckPos;
        public T3DVector DeckLoc; 

        public SPFiringEvent(FiringEventType eventType, double time)
        {
            EventType = eventType;
            this._Time = time;
        }

        public double Time
        {
            get { return this._Time; }
            set { this._Time = value; }
        }

        public int Event
        {
            // Gives the integer value of the event type enum.
            get { return (int)EventType; }
        }

        /// <summary>
        /// Weight is kept as set; this converts it with UnitsMgr as a charge mass.
        /// </summary>
        public double WeightInDisplayUnits { get { return UnitsMgr.Convert(Weight, UnitType.ChargeMass); } }

        public override string ToString()
        {
            // Node must be set before calling; SPHole nodes use HoleID and other nodes use GetID.
            string sName = (Node is SPHole) ? (Node as SPHole).HoleID : Node.GetID();
            // Time prints with no decimals, so 12.6 shows as "13".
            return sName + ": " + EventType.ToString() + ": " + Time.ToString("f0");
        }

    }

    public class SPFiringEvents
    {
        public List<SPFiringEvent> Events { get { return this._Events; } }
        List<SPFiringEvent> _Events = new List<SPFiringEvent>();
    }
}
