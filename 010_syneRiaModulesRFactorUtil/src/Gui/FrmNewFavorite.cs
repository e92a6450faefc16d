using System;
using System.Collections;

namespace syneRia.Modules.RFactorUtil.Gui
{
	/// <summary>
	/// Asks for the game name of a new favorite: the name dialog of the filters, with the names
	/// of the favorites as the names already taken.
	/// </summary>
	public class FrmNewFavorite : FrmFilterName
	{
		public string ServerName
		{
			get
			{
				return FilterName;
			}
		}

		public FrmNewFavorite(RFactorFavorites favorites) : base(getServerNames(favorites))
		{
			this.Text = "New favorite";
		}

		private static ArrayList getServerNames(RFactorFavorites favorites)
		{
			ArrayList names = new ArrayList();
			foreach (RFactorFavorite favorite in favorites.GetFavorites())
			{
				names.Add(favorite.ServerName);
			}
			return names;
		}
	}
}
