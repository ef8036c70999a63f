/*
 * Concrete subclass of VuMarkAbstractBehaviour with no members of its own.
 */
using UnityEngine;

namespace Vuforia
{
    public class VuMarkBehaviour : VuMarkAbstractBehaviour
    {
    }
}
