/// <summary>
/// Loads a city from its saved key. The backup key is used only when the main record is missing, no
/// population is given and resetCity is false; other cases build a new city. A loaded city gets
/// SetInfo with residentPopulation if loadOldCity is true, else -1. Every result is registered.
/// </summary>
public class CityBuilder
{
	public static City Instantiate (CityType type, bool resetCity, bool loadOldCity, double residentPopulation = 0)
	{
		City city = DataAccessManager.Deserialize<City> (type.ToString () + "_Data");

		bool existBakcupRecord = !string.IsNullOrEmpty (DataAccessManager.LoadStringFromDisk (type.ToString () + "_Data_Backup"));
		bool createNewCity = false;
		if (city == null)
		{
			if (residentPopulation <= 0)
			{
				if (existBakcupRecord && !resetCity)
					city = DataAccessManager.Deserialize<City> (type.ToString () + "_Data_Backup");
				else
					createNewCity = true;		
			}
			else
			{
				createNewCity = true;		
			}
		}

		if (createNewCity || city == null)
			city = new City (type, residentPopulation);
		else
			city.SetInfo (loadOldCity ? residentPopulation : -1);
		
		city.RegisterInChatRoom ();

		return city;
	}
}
