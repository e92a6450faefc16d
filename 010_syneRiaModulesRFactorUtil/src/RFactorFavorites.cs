/*
 * Keeps favourite servers in a Hashtable keyed by server name, so at most one favourite exists per
 * name. Add and remove return false and raise no event for null input, or when the name is already
 * present or already absent. On success they change the table first and then raise FavoriteAdded
 * or FavoriteRemoved with that favourite. RFactorFavorite rejects null or empty names and compares
 * by name only.
 */
using System;
using System.Collections;
namespace syneRia.Modules.RFactorUtil
{
	public class RFactorFavorite
	{
		private string _serverName;
		public string ServerName
		{
			get
			{
				return _serverName;
			}
		}
		public RFactorFavorite(string serverName)
		{
			if(serverName==null || serverName.Length==0)
			{
				throw new ArgumentException("ServerName has to be a valid string, with length > 0.","string serverName");
			}
			_serverName=serverName;			
		}
		public override string ToString()
		{
			return _serverName;
		}
		public override bool  Equals(object obj)
		{			
			RFactorFavorite rFactorFavorite=(RFactorFavorite)obj;
			return _serverName.Equals(rFactorFavorite._serverName);
		}

		public override int GetHashCode()
		{
			return _serverName.GetHashCode();
		}
	}
	public class RFactorFavorites
	{
		private Hashtable _favorites;
		public event RFactorFavoriteEventHandler FavoriteAdded;
		public event RFactorFavoriteEventHandler FavoriteRemoved;
		public RFactorFavorites()
		{			
			_favorites=new Hashtable();
		}
		public bool AddFavorite(RFactorFavorite favorite)
		{
			if(favorite!=null && !_favorites.ContainsKey(favorite.ServerName))
			{		
				_favorites.Add(favorite.ServerName,favorite);
				onFavoriteAdded(new RFactorFavoriteEventArgs(favorite));
				return true;
			}
			return false;
		}
		public bool RemoveFavorite(RFactorFavorite favorite)
		{
			if(favorite!=null && _favorites.ContainsKey(favorite.ServerName))
			{		
				// The event carries the favourite passed in, which matches the stored one by name
				// but may be a different instance.
				_favorites.Remove(favorite.ServerName);
				onFavoriteRemoved(new RFactorFavoriteEventArgs(favorite));
				return true;
			}
			return false;
		}
		/// <summary>
		/// Uses the same case-sensitive string key as AddFavorite, so "Server" and "server" are
		/// different favourites.
		/// </summary>
		public bool IsFavorite(string gameName)
		{			
			return _favorites.ContainsKey(gameName);
		}
		public RFactorFavorite[] GetFavorites()
		{
			// Builds a new array on each call, so changing it leaves the table untouched; its
			// order follows Hashtable enumeration, not the order of adding.
			return (RFactorFavorite[])new ArrayList(_favorites.Values).ToArray(typeof(RFactorFavorite));			
		}
		protected void onFavoriteAdded(RFactorFavoriteEventArgs e)
		{
			if(FavoriteAdded!=null)
			{
				FavoriteAdded(this,e);
			}
		}
		protected void onFavoriteRemoved(RFactorFavoriteEventArgs e)
		{
			if(FavoriteRemoved!=null)
			{
				FavoriteRemoved(this,e);
			}
		}
	}
	public class RFactorFavoriteEventArgs:EventArgs
	{
		private RFactorFavorite _favorite;
		public RFactorFavorite Favorite
		{
			get
			{
				return _favorite;
			}
		}

		public RFactorFavoriteEventArgs(RFactorFavorite favorite):base()
		{
			_favorite=favorite;
		}
	}
}
