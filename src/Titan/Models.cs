using System;
using System.Collections.Generic;
using System.Data.Objects.DataClasses;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Titan.Dal.Models
{
    /// <summary>
    /// A case: its run parameters, its RAM data (units with their events, tanks and manifolds, pipes,
    /// spare pools, components), its objective stack, and the results and tracer rows of its last run.
    /// </summary>
    public class datCase
    {
        private EntityCollection<datUnit> _datUnits;
        private EntityCollection<datPipe> _datPipes;
        private EntityCollection<datSparePool> _datSparePools;

        public datCase()
        {
            CaseGuid = Guid.NewGuid();
            datSystem = new datSystem();
            datComponents = new List<component>();
            datTanks = new List<datTank>();
            datObjectives = new List<datObjective>();
            datTracers = new List<outTracer>();
        }

        public Guid CaseGuid { get; set; }
        public long LastID { get; set; }
        public string LastRunTime { get; set; }
        public datSystem datSystem { get; set; }
        public List<component> datComponents { get; set; }
        public List<datTank> datTanks { get; set; }
        public List<datObjective> datObjectives { get; set; }
        public List<outTracer> datTracers { get; set; }

        [IgnoreDataMember]
        public EntityCollection<datUnit> datUnits
        {
            get { return _datUnits ?? (_datUnits = new EntityCollection<datUnit>()); }
        }

        [IgnoreDataMember]
        public EntityCollection<datPipe> datPipes
        {
            get { return _datPipes ?? (_datPipes = new EntityCollection<datPipe>()); }
        }

        [IgnoreDataMember]
        public EntityCollection<datSparePool> datSparePools
        {
            get { return _datSparePools ?? (_datSparePools = new EntityCollection<datSparePool>()); }
        }

        // The entity collections are written to the case file through these lists.
        public List<datUnit> Units
        {
            get { return datUnits.ToList(); }
            set { Fill(datUnits, value); }
        }

        public List<datPipe> Pipes
        {
            get { return datPipes.ToList(); }
            set { Fill(datPipes, value); }
        }

        public List<datSparePool> SparePools
        {
            get { return datSparePools.ToList(); }
            set { Fill(datSparePools, value); }
        }

        /// <summary>The case's working folder for its run files and script project, ending in a path separator.</summary>
        public string WorkingFolder
        {
            get { return Path.Combine(Path.GetTempPath(), "ZALRONIX", CaseGuid.ToString("N")) + Path.DirectorySeparatorChar; }
        }

        public long NewID()
        {
            return ++LastID;
        }

        private static void Fill<T>(EntityCollection<T> collection, List<T> items) where T : class
        {
            collection.Clear();
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }

    /// <summary>The case's run parameters.</summary>
    public class datSystem
    {
        /// <summary>Start date of the simulation.</summary>
        public DateTime? R1 { get; set; }
        /// <summary>First lifecycle to run.</summary>
        public int? R3 { get; set; }
        /// <summary>Last lifecycle to run.</summary>
        public int? R4 { get; set; }
        /// <summary>Length of a lifecycle, in hours.</summary>
        public double? MissionTime { get; set; }
        public int? Timeslices { get; set; }
        public int? LifeCycles { get; set; }
        /// <summary>Language of the case's key routines: 0 Visual Basic, 1 C#.</summary>
        public int CodeLanguage { get; set; }
    }

    /// <summary>A failure event, placed on units.</summary>
    public class component
    {
        public long ComponentID { get; set; }
        public int CaseNumber { get; set; }
        public string Tag { get; set; }
        /// <summary>Mean time between failures, in hours.</summary>
        public double Mtbf { get; set; }
        /// <summary>Mean time to repair, in hours.</summary>
        public double Mttr { get; set; }
        public long? SparePoolID { get; set; }
    }

    /// <summary>A producing unit of the flow diagram, with the events and rate multipliers of its unit diagram.</summary>
    public class datUnit
    {
        public datUnit()
        {
            Nodes = new List<datUnitNode>();
            Links = new List<datLink>();
            outUnitDatas = new List<outUnitData>();
        }

        public long ID { get; set; }
        public string Name { get; set; }
        public double Capacity { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public List<datUnitNode> Nodes { get; set; }
        public List<datLink> Links { get; set; }
        public List<outUnitData> outUnitDatas { get; set; }
    }

    /// <summary>An event (ComponentID set) or a rate multiplier on a unit diagram.</summary>
    public class datUnitNode
    {
        public datUnitNode()
        {
            Active = true;
            Factor = 1;
        }

        public long ID { get; set; }
        public long? ComponentID { get; set; }
        public double Factor { get; set; }
        public bool Active { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>A link between two nodes of a unit diagram: a rate multiplier acts on the events it links to.</summary>
    public class datLink
    {
        public long FromID { get; set; }
        public long ToID { get; set; }
    }

    /// <summary>A tank, or with IsManifold a manifold, of the flow diagram.</summary>
    public class datTank
    {
        public datTank()
        {
            outTankEvents = new List<outTankEvent>();
        }

        public long ID { get; set; }
        public string Name { get; set; }
        public bool IsManifold { get; set; }
        public double Capacity { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public List<outTankEvent> outTankEvents { get; set; }
    }

    /// <summary>A pipe from one unit or tank to another.</summary>
    public class datPipe
    {
        public datPipe()
        {
            outPipeDatas = new List<outPipeData>();
        }

        public long ID { get; set; }
        public long FromID { get; set; }
        public long ToID { get; set; }
        public List<outPipeData> outPipeDatas { get; set; }
    }

    public class datSparePool
    {
        public datSparePool()
        {
            outSpareUsages = new List<outSpareUsage>();
        }

        public long ID { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public List<outSpareUsage> outSpareUsages { get; set; }
    }

    /// <summary>An objective of the simulation, on a named unit or tank.</summary>
    public class datObjective
    {
        public datObjective()
        {
            Enabled = true;
        }

        public string Entity { get; set; }
        public string Function { get; set; }
        public bool Enabled { get; set; }
    }

    public class outUnitData
    {
        public int LifeCycle { get; set; }
        public double Availability { get; set; }
        public double UtilizedCapacity { get; set; }
    }

    public class outPipeData
    {
        public int LifeCycle { get; set; }
        public double Flow { get; set; }
    }

    public class outTankEvent
    {
        public int LifeCycle { get; set; }
        /// <summary>Hours the tank's source was down, so that the tank was drawn on.</summary>
        public double DrawDownHours { get; set; }
    }

    public class outSpareUsage
    {
        public int LifeCycle { get; set; }
        public int Used { get; set; }
    }

    /// <summary>A failure or repair of an event during a lifecycle.</summary>
    public class outTracer
    {
        public int LifeCycle { get; set; }
        public double Time { get; set; }
        public long ComponentID { get; set; }
        public string Event { get; set; }
    }
}
