/*
 * Makes sure a VelrivikBehaviours set holds an instance of each requested behaviour type, creating
 * missing ones through the generic InitializeBehaviour called by reflection. It also extends a
 * list of include expressions for MtoContainer queries with CredentialCheck when the include
 * behaviour asks for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using AlleRo;
using OfflineAccessDataLayer.Database.MtoEntity;
using VelrivikApi.Data.Behaviours;
using VelrivikApi.Data.Enums;

namespace OfflineAccessDataLayer.Behaviours
{
	/// <summary>
	/// Ensures a VelrivikBehaviours set contains an instance of each requested behaviour type.
	/// </summary>
	public static class BehaviourFactory
	{
		/// <summary>
		/// Returns the given behaviour as is, or a new default T when it is null; Initialize calls
		/// this through reflection so that a runtime Type can supply T.
		/// </summary>
		public static T InitializeBehaviour<T>(T behaviour = null) where T : VelrivikBehaviour, new()
		{
			if (behaviour == null)
				behaviour = new T();
			return behaviour;
		}

		public static VelrivikBehaviours Initialize(VelrivikBehaviours? behaviours = null,
			params Type[] requiredTypes)
		{
			// Rejects types that VelrivikBehaviour itself is assignable to, i.e. VelrivikBehaviour and its
			// base types, not types unrelated to it.
			if (requiredTypes.Any(x => x.IsAssignableFrom(typeof(VelrivikBehaviour))))
				throw new ArgumentException("requiredTypes müssen vom Typ: VelrivikBehaviour abgeleitet sein");
			
			if (behaviours == null)
				behaviours = new VelrivikBehaviours(Array.Empty<VelrivikBehaviour>());

			foreach (var type in requiredTypes)
			{
				// MakeGenericMethod throws ArgumentException if the type does not derive from
				// VelrivikBehaviour or lacks a public parameterless constructor, so unrelated
				// types fail here rather than at the check above.
				var initializeMethodInfo = 
					typeof(BehaviourFactory)
						.GetMethod(nameof(InitializeBehaviour), BindingFlags.Public | BindingFlags.Static)
						.MakeGenericMethod(type);
				
				// Matches the exact runtime type only, so an instance of a subclass does not count
				// as present and a new instance of the requested type is added.
				var existingBehaviours = 
					behaviours.Behaviours.Where(x => x.GetType() == type).ToList();
				
				if (existingBehaviours.Any())
				{
					foreach (var existingBehaviour in existingBehaviours)
					{
						initializeMethodInfo.Invoke(null, new object[]{ existingBehaviour });
					}
				}
				else
				{
					var currentBehaviour = (VelrivikBehaviour)initializeMethodInfo.Invoke(null, new object[] { null });
					// Adds to the collection of the passed set, so the caller's object is changed
					// and the same instance is returned.
					behaviours.Behaviours.Add(currentBehaviour);
				}
			}

			return behaviours;
		}

		public static Expression<Func<T, object>>[] UpdateNavigationExpression<T>(
			VelrivikIncludeBehaviour includeBehaviour, 
			params Expression<Func<T, object>>[] originalExpressions) where T : MtoContainer
		{
			var resultExpressions = new List<Expression<Func<T, object>>>();
			// Example: if the included data holds IncludeData_Container_CredentialCheck and the
			// originals are [a, b], the result is [x => x.CredentialCheck, a, b]; otherwise the
			// original array itself is returned.
			if (includeBehaviour._includedData.Select(x => (IncludeData)x).ToArray().Contains(IncludeData.IncludeData_Container_CredentialCheck))
			{
				resultExpressions.Add(x => x.CredentialCheck);
			}
			
			
			if (resultExpressions.Any())
			{
				resultExpressions.AddRange(originalExpressions);
				return resultExpressions.ToArray();
			}

			return originalExpressions;
		}
	}
}
