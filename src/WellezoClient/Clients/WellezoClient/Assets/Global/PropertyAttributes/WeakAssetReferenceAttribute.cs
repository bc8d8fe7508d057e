/*
 * Property attribute that stores a target Type for a weak asset reference field; without an
 * argument it defaults to UnityEngine.Object.
 */
using UnityEngine;
using System;

namespace leash.game.resourcemanager
{
	public class WeakAssetReferenceAttribute : PropertyAttribute {
		private Type m_TargetType;
		public Type Type { get { return m_TargetType; } }
		
		public WeakAssetReferenceAttribute(Type type) {
			m_TargetType = type;
		}
		
		public WeakAssetReferenceAttribute() {
			m_TargetType = typeof(UnityEngine.Object);
		}
	}
}
