/*
 * Marker component that lets tutorials find scene objects by a tag chosen in the inspector.
 */
using UnityEngine;

public class TutorialFinder : MonoBehaviour 
{
	[SerializeField]
	private Tags _tutorialTag;

	public Tags tutorialTag
	{
		get{ return _tutorialTag; }
	}

	public enum Tags
	{
		None = 0,
		NewFactorySign = 1,
		AcceptInBuyingNewFactory = 2,
		CancleInBuyingNewFactory = 3,

		CinemaBuilding = 4,
		CinemaBuildingCenter = 5,

		ManagerButton = 6,

		MenuButton = 7,

		LabooSign = 8
	}
}
