// Stand-in for the engine's Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		private bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
				{
					return;
				}
				m_Enabled = value;
				EnabledChanged();
			}
		}

		internal virtual void EnabledChanged()
		{
		}
	}
}
