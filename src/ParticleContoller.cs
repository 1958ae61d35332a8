/*
 * Each frame, sets the attached ParticleSystem's simulation speed to the delta rate
 * DeltaTimeController reports for the Type chosen in the inspector.
 */
using UnityEngine;
using app.manager;

using Type = app.manager.DeltaTimeController.Type;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleContoller : MonoBehaviour
{

    ParticleSystem particle { get; set; }

    void Awake ()
    {
        particle = GetComponent<ParticleSystem>();
    }

    void Update()
    {
        var main = particle.main;
        
        main.simulationSpeed = DeltaTimeController.getDeltaRate(this.Type);
    }

    [SerializeField]
    Type Type = Type.Max;

}
