/*
 * Serializable driver profile: names, age, racing years, hobbies, hometown and driver constant.
 */
using System;

[Serializable]
public class FSGDriver
{
    public string RealName;
    public string NickName;
    public int Age;
    public int YearsRacing;
    public string Hobbies;
    public string HomeTown;
    public GameConstants.Driver DriverRef;
}
