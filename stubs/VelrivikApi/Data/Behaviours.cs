// Stand-in for the behaviour classes of the server API client library (namespace VelrivikApi.Data.Behaviours; the
// library is not in the repo and no registry serves it): options a caller passes along with a data request.
using System.Collections.Generic;

namespace VelrivikApi.Data.Behaviours
{
    public class VelrivikBehaviour
    {
    }

    /// <summary>A set of behaviours, at most one of each type.</summary>
    public class VelrivikBehaviours
    {
        public List<VelrivikBehaviour> Behaviours { get; set; }

        public VelrivikBehaviours(VelrivikBehaviour[] behaviours)
        {
            Behaviours = new List<VelrivikBehaviour>(behaviours);
        }
    }

    /// <summary>Which related data to load along with the requested data (values of AlleRo.IncludeData).</summary>
    public class VelrivikIncludeBehaviour : VelrivikBehaviour
    {
        public List<int> _includedData = new List<int>();
    }
}
