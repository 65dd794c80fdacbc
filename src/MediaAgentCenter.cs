/*
 * Keeps a registry of MediaAgent objects keyed by agent MID, plus a second index from camera UUID
 * to the MIDs of that camera's agents. Add and Del change both maps while holding the lock on the
 * MID dictionary. Lookups by camera UUID read the MID list from the second index and turn it back
 * into agents through the list overload of GetMediaAgent. The stream, protocol, profile and
 * session overloads then filter that result. Other lookups scan every agent, and the token lookups
 * also lock each agent's token list.
 */
using CommonLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DllSystemMan
{
	class MediaAgentCenter
	{
		public	Dictionary<uint,MediaAgent>			m_dicMediaAgentMid		=new Dictionary<uint,MediaAgent>();//pk agent mid
		/// <summary>
		/// A camera's list is created on its first Add and Del never removes it, even once it is
		/// empty.
		/// </summary>
		public	Dictionary<Guid,List<uint>>			m_dicMediaAgentUuid		=new Dictionary<Guid,List<uint>>();//cam uuid -> agentMid

		public MediaAgentCenter()
		{
		}

		~MediaAgentCenter()
		{
		}

		public void Add(MediaAgent mediaAgent)
		{
			lock(m_dicMediaAgentMid)
			{
				if(m_dicMediaAgentMid.ContainsKey(mediaAgent.m_nAgentMID))
				{
					return;
				}

				m_dicMediaAgentMid.Add(mediaAgent.m_nAgentMID,mediaAgent);

				lock(m_dicMediaAgentUuid)
				{
					if(!m_dicMediaAgentUuid.ContainsKey(mediaAgent.m_CamUuid))
					{
						m_dicMediaAgentUuid.Add(mediaAgent.m_CamUuid,new List<uint>());
					}
					List<uint> lstAgentMid=m_dicMediaAgentUuid[mediaAgent.m_CamUuid];
					// List.Find returns the default value 0 when nothing matches, so 0 is read
					// here as not yet listed.
					uint nFoundMid=lstAgentMid.Find((uint item)=>
					{
						return item==mediaAgent.m_nAgentMID;
					});
					if(nFoundMid==0)
					{
						lstAgentMid.Add(mediaAgent.m_nAgentMID);
					}
				}
			}
		}

		public void Del(uint nAgentMid)
		{
			lock(m_dicMediaAgentMid)
			{
				if(!m_dicMediaAgentMid.ContainsKey(nAgentMid))
				{
					return;
				}

				// This call takes the lock already held above; C# locks are reentrant for the same
				// thread, so it does not block.
				MediaAgent mediaAgent=GetMediaAgent(nAgentMid);
				m_dicMediaAgentMid.Remove(nAgentMid);

				if(mediaAgent!=null && m_dicMediaAgentUuid.ContainsKey(mediaAgent.m_CamUuid))
				{
					List<uint> lstAgentMid=m_dicMediaAgentUuid[mediaAgent.m_CamUuid];
					lstAgentMid.Remove(nAgentMid);
				}
			}
		}

		public List<MediaAgent> GetMediaAgentAll()
		{
			List<MediaAgent> lst;
			lock(m_dicMediaAgentMid)
			{
				lst=m_dicMediaAgentMid.Values.ToList<MediaAgent>();
			}
			return lst;
		}

		public MediaAgent GetMediaAgent(uint nAgentMid)
		{
			lock(m_dicMediaAgentMid)
			{
				if(m_dicMediaAgentMid.ContainsKey(nAgentMid))
				{
					return m_dicMediaAgentMid[nAgentMid];
				}
				else
				{
					return null;
				}
			}
		}

		public List<MediaAgent> GetMediaAgent(List<uint> arrAgentMid)
		{
			lock(m_dicMediaAgentMid)
			{
				List<MediaAgent> lst=new List<MediaAgent>();
				foreach(uint nAgentMid in arrAgentMid)
				{
					if(m_dicMediaAgentMid.ContainsKey(nAgentMid))
					{
						lst.Add(m_dicMediaAgentMid[nAgentMid]);
					}
				}
				return lst;
			}
		}

		/// <summary>
		/// Returns the first agent, in dictionary enumeration order, that has a token whose media
		/// ID matches, or null if none does.
		/// </summary>
		public MediaAgent GetMediaAgentTokenMid(uint nTokenMid)
		{
			lock(m_dicMediaAgentMid)
			{
				List<MediaAgent> lst=m_dicMediaAgentMid.Values.ToList<MediaAgent>();
				foreach(MediaAgent mediaAgent in lst)
				{
					lock(mediaAgent.m_lstToken)
					{
						foreach(MediaToken token in mediaAgent.m_lstToken)
						{
							if(token.m_nMediaID==nTokenMid)
							{
								return mediaAgent;
							}
						}
					}
				}
				return null;
			}
		}

		public List<MediaAgent> GetMediaAgentDevUuid(Guid deviceUuid)
		{
			lock(m_dicMediaAgentMid)
			{
				List<MediaAgent> lst=m_dicMediaAgentMid.Values.ToList<MediaAgent>();
				List<MediaAgent> lstAgent=lst.FindAll((MediaAgent item)=>
				{
					return item.m_DeviceUuid==deviceUuid;
				});
				return lstAgent;
			}
		}

		/// <summary>
		/// Returns null for a camera that was never added, but an empty list once all of its agents
		/// have been deleted.
		/// </summary>
		public List<MediaAgent> GetMediaAgentCamUuid(Guid uuid)
		{
			lock(m_dicMediaAgentMid)
			{
				if(m_dicMediaAgentUuid.ContainsKey(uuid))
				{
					return GetMediaAgent(m_dicMediaAgentUuid[uuid]);
				}
				else
				{
					return null;
				}
			}
		}

		public List<MediaAgent> GetMediaAgent(Guid uuid,STREAM_TYPE nStreamType,MEDIA_PROTOCOL_TYPE nPtclType)
		{
			lock(m_dicMediaAgentMid)
			{
				List<MediaAgent> lst=GetMediaAgentCamUuid(uuid);
				if(lst!=null)
				{
					// An empty list from the UUID lookup gives an empty result here, not null.
					List<MediaAgent> lstAgent=lst.FindAll((MediaAgent item)=>
					{
						return	item.m_nStreamType==nStreamType &&  item.m_nPtclType==nPtclType;
					});
					return lstAgent;
				}
				else
				{
					return null;
				}
			}
		}

		public MediaAgent GetMediaAgent(Guid uuid,uint nVideoInx,STREAM_TYPE nStreamType,MEDIA_PROTOCOL_TYPE nPtclType)
		{
			lock(m_dicMediaAgentMid)
			{
				List<MediaAgent> lst=GetMediaAgentCamUuid(uuid);
				if(lst!=null)
				{
					// With several matches, the agent whose MID was listed first for the camera
					// wins.
					MediaAgent mediaAgent=lst.Find((MediaAgent item)=>
					{
						return	item.m_nVideoProfile==nVideoInx && 
								item.m_nStreamType==nStreamType && 
								item.m_nPtclType==nPtclType;
					});
					return mediaAgent;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Returns null unless the matching agent's token list holds a token with this session ID.
		/// </summary>
		public MediaAgent GetMediaAgent(Guid uuid,uint nVideoInx,STREAM_TYPE nStreamType,MEDIA_PROTOCOL_TYPE nPtclType,uint nSessionId)
		{
			lock(m_dicMediaAgentMid)
			{
				MediaAgent mediaAgent=GetMediaAgent(uuid,nVideoInx,nStreamType,nPtclType);
				if(mediaAgent!=null)
				{
					lock(mediaAgent.m_lstToken)
					{
						MediaToken mediaToken=mediaAgent.m_lstToken.Find((MediaToken item)=>
						{
							return	item.m_nSessID==nSessionId;
						});
						if(mediaToken!=null)
						{
							return mediaAgent;
						}
					}
				}
				return null;
			}
		}
	}
}
