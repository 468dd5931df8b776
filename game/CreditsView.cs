/*
 * Credits window with no behavior beyond what BaseWindow provides.
 */
using UnityEngine;

public class CreditsView : BaseWindow
{
}
