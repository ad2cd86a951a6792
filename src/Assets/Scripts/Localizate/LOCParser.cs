/*
 * Declares an empty MonoBehaviour with no fields or methods, so attaching it to an object adds no
 * behaviour.
 */
using UnityEngine;

class LOCParser : MonoBehaviour {

}
