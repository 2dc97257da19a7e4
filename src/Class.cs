using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// A class of units, as the scenario gives it. Speeds are in m/s, angles in radians, ranges and
/// altitudes in metres; consumption is per metre travelled, fail probability per second.
/// </summary>
public class Class {
	
	public int id;
	public string name;
	public ClassType type;
	public string country;
	public List<ClassType> hits = new List<ClassType>();
	public bool missileControl;
	public float optimalRange;
	public PathConstraints pathConstraints;
	public bool gps;
	public float distanceRadarOn;
	public bool sarh;
	public float minSpeed;
	public float maxSpeed;
	public float acceleration;
	public float deceleration;
	public float turnRate;
	public float verticalAngleRange;
	public float cruiseAltitude;
	public MissileTechnique missileTechnique;
	// (distance from the target, altitude) points flown before landing on it.
	public List<float[]> landingPattern = new List<float[]>();
	public FuelType fuelType;
	public float fuel;
	public float consumption;
	public float failProbability;
	public float damage;
	public float hull;
	public List<JObject> modules = new List<JObject>();
	
	public int getID(){
		return id;
	}
	
	public string getName(){
		return name;
	}
	
	public ClassType getClassType(){
		return type;
	}
	
	public Country getCountry(){
		return GameController.getCountries().Find(playCountry => playCountry.name == country);
	}
	
	public bool canHit(ClassType targetType){
		return hits.Contains(targetType);
	}
	
	public bool needsMissileControl(){
		return missileControl;
	}
	
	public float getOptimalRange(){
		return optimalRange;
	}
	
	public PathConstraints getPathConstraints(){
		return pathConstraints;
	}
	
	public bool hasGPSGuidance(){
		return gps;
	}
	
	public float getDistanceRadarOn(){
		return distanceRadarOn;
	}
	
	public bool needsIlluminatedTarget(){
		return sarh;
	}
	
	// No art is shipped: a blank placeholder named after what it would show.
	public Sprite getSprite(Visibility visibility, Relation relation, bool selected, bool transferose){
		return new Sprite{name = name + " " + visibility + " " + relation};
	}
	
	// A module with a range is a radar or a missile control.
	public List<Module> getModuleTemplates(){
		return modules.ConvertAll(module => module["maxRange"] != null ? module.ToObject<AngularModule>() : module.ToObject<Module>());
	}
}
