/*
 * Computes the sun's position and the day's sunrise and sunset for a function-block node, from one
 * date/time input and latitude/longitude parameters. The constructor builds the input, output and
 * parameter terminal collections once, and Evaluate reads them back by name. Evaluate turns the
 * input's local clock time into a UTC day number with FNday, then calls FNsun, which leaves the
 * sun's mean longitude, right ascension and declination in instance fields. Evaluate rotates those
 * into horizon coordinates for azimuth and altitude, uses f0's half-day arc for sunrise and
 * sunset, and writes all five outputs. FNrange folds angles into one turn throughout.
 */
namespace RALROVO.AlvoTix.FBDHVAC
{
    using System;
    using RALROVO.EvaluationEngine.FBD;
    using RALROVO.EvaluationEngine.FBD.Terminals;
    using RALROVO.EvaluationEngine.FBD.Variables;
    using FBD = RALROVO.EvaluationEngine.FBD;

    /// <summary>
    /// Implementation of the FBD solar calculator block.
    /// </summary>
    public class T40_SolarCalculatorNode : FunctionNode
    {
        /// <summary>
        /// Evaluate looks terminals up by these same strings, so a name changed here must still
        /// match the one passed to CreateParameters.
        /// </summary>
        private const string TERMINALNAME_INPUT = "datetime";
        private const string TERMINALNAME_OUTPUT_SUNSHINE = "Sunshine";
        private const string TERMINALNAME_OUTPUT_AZIMUTH = "Azimuth";
        private const string TERMINALNAME_OUTPUT_ALTITUDE = "Altitude";
        private const string TERMINALNAME_OUTPUT_SUNRISE = "Sunrise";
        private const string TERMINALNAME_OUTPUT_SUNSET = "Sunset";
        private const string TERMINALNAME_LATITUDE = "Latitude";
        private const string TERMINALNAME_LONGITUDE = "Longitude";

        /// <summary>
        /// Collection of Inputs  - holder for "datetime" input.
        /// </summary>
        TerminalCollection m_inputs;

        /// <summary>
        /// Collection of Outputs  - holder for "Sunshine", "Azimuth", "Altitude", "Sunrise" and "Sunset" outputs.
        /// </summary>
        TerminalCollection m_outputs;

        /// <summary>
        /// Collection of Parameters - holder for "Latitude" and "Longitude" parameters values.
        /// </summary>
        TerminalCollection m_parameters;

        /// <summary>
        /// Working state shared between methods. FNsun writes L and g (radians), RA (degrees after
        /// its last step) and delta (radians), and uses x and y as scratch. Evaluate then reads L,
        /// RA and delta and reuses x, y and z for the hour-angle vector. FNsun must therefore run
        /// before Evaluate forms the hour angle.
        /// </summary>
        double L;
        double RA;
        double g;
        double daylen;
        double delta;
        double x;
        double y;
        double z;

        /// <summary>
        /// Creates the terminals.
        /// </summary>
        private void CreateTerminals()
        {
            /// inputterminals
            m_inputs = new TerminalCollection();
            // Until something is wired to the input, its default value is DateTime.MinValue.
            DateTimeVariable varbox_Input = new DateTimeVariable("datetime", string.Empty, DateTime.MinValue, this);
            m_inputs.AddTerminal(
                new InputTerminal(
                    TerminalParameters.CreateParameters(
                                this,
                                TERMINALNAME_INPUT,
                                null,
                                IVariable.CreateVariable(varbox_Input, "datetime_default"),
                                TerminalStatus.Visible,
                                TerminalPresence.Mandatory,
                                new Type[] { typeof(DateTimeVariable) }
                                    )));

            // outpterminals

            m_outputs = new TerminalCollection();

            /// sunshine boolean value
            BoolVariable OutputValue_sunshine =
                new BoolVariable("Sunshine", string.Empty, false, this);

            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(
                                this,
                                TERMINALNAME_OUTPUT_SUNSHINE,
                                OutputValue_sunshine,
                                IVariable.CreateVariable(OutputValue_sunshine, "Sunshine_man_val"),
                                TerminalStatus.Visible,
                                TerminalPresence.Mandatory,
                                new Type[] { typeof(BoolVariable) }
                                    )));

            /// azimuth double value
            DoubleVariable OutputValue_azimuth =
                new DoubleVariable("Azimuth", "deg.", 0, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(
                                this,
                                TERMINALNAME_OUTPUT_AZIMUTH,
                                OutputValue_azimuth,
                                IVariable.CreateVariable(OutputValue_azimuth, "Azimuth_man_val"),
                                TerminalStatus.Visible,
                                TerminalPresence.Mandatory,
                                new Type[] { typeof(DoubleVariable) }
                                    )));

            // altitude double value
            DoubleVariable OutputValue_altitude =
                new DoubleVariable("Altitude", "deg.", 0, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(
                                this,
                                TERMINALNAME_OUTPUT_ALTITUDE,
                                OutputValue_altitude,
                                IVariable.CreateVariable(OutputValue_altitude, "Altitude_man_val"),
                                TerminalStatus.Visible,
                                TerminalPresence.Mandatory,
                                new Type[] { typeof(DoubleVariable) }
                                    )));

            /// sunrise datetime value
            DateTimeVariable OutputValue_sunrise =
                new DateTimeVariable("Sunrise", string.Empty, DateTime.MinValue, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(
                                this,
                                TERMINALNAME_OUTPUT_SUNRISE,
                                OutputValue_sunrise,
                                IVariable.CreateVariable(OutputValue_sunrise, "Sunrise_man_val"),
                                TerminalStatus.Visible,
                                TerminalPresence.Mandatory,
                                new Type[] { typeof(DateTimeVariable) }
                                    )));


            // sunset datetime value

            DateTimeVariable OutputValue_sunset =
                new DateTimeVariable("Sunset", string.Empty, DateTime.MinValue, this);
            m_outputs.AddTerminal(
                new OutputTerminal(
                    TerminalParameters.CreateParameters(
                                this,
                                TERMINALNAME_OUTPUT_SUNSET,
                                OutputValue_sunset,
                                IVariable.CreateVariable(OutputValue_sunset, "Sunset_man_val"),
                                TerminalStatus.Visible,
                                TerminalPresence.Mandatory,
                                new Type[] { typeof(DateTimeVariable) }
                                    )));

            // parameters terminals 

            m_parameters = new TerminalCollection();

            DoubleVariable varSettingParameter_latitude =
                 new DoubleVariable("Latitude", "0", 50, this);

            m_parameters.AddTerminal(
                new ParameterTerminal(
                    TerminalParameters.CreateParameters(
                                this,
                                TERMINALNAME_LATITUDE,
                                varSettingParameter_latitude,
                                IVariable.CreateVariable(varSettingParameter_latitude, "Latitude_default"),
                                TerminalStatus.Visible,
                                TerminalPresence.Mandatory,
                                new Type[] { typeof(DoubleVariable), typeof(Int64Variable) }
                                    )));

            DoubleVariable varSettingParameter_longitude =
                 new DoubleVariable("Longitude", "0", 14.4, this);

            m_parameters.AddTerminal(
                new ParameterTerminal(
                    TerminalParameters.CreateParameters(
                                this,
                                TERMINALNAME_LONGITUDE,
                                varSettingParameter_longitude,
                                IVariable.CreateVariable(varSettingParameter_longitude, "Longitude_default"),
                                TerminalStatus.Visible,
                                TerminalPresence.Mandatory,
                                new Type[] { typeof(DoubleVariable), typeof(Int64Variable) }
                                    )));
        }

        /// <summary>
        /// degs converts radians to degrees and rads does the reverse; tpi is the full turn that
        /// FNrange reduces by.
        /// </summary>
        double pi = 3.14159265358979323846;
        double tpi = 2 * 3.14159265358979323846;
        double degs = 180 / 3.14159265358979323846;
        double rads = 3.14159265358979323846 / 180;
        double SunDia = 0.53; // Sun diameter degrees
        double AirRefr = 34.0 / 60.0; // Degrees - how high the sun appears to be

        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        /// <param name="guid">GUID value.</param>
        public T40_SolarCalculatorNode(Guid guid) : base(guid) 
        {
            // Building the terminals here means Inputs, Outputs and Parameters are populated
            // before any Evaluate call.
            CreateTerminals();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public T40_SolarCalculatorNode() : this(Guid.Empty) { }

        /// <summary>
        /// Initialize node.
        /// </summary>
        /// <param name="environment">Environment instance.</param>
        /// <param name="reason">Initialization reason.</param>
        public override void Initialize(FBD.Environment environment, FBD.InitializationReason reason)
        {
        }

        /// <summary>
        /// Gets the Inputs Terminal Collection.
        /// </summary>
        public override TerminalCollection Inputs
        {
            // Each getter returns the instance built in the constructor; Evaluate indexes these by
            // terminal name.
            get { return m_inputs; }
        }

        /// <summary>
        /// Gets the Outputs Terminal Collection.
        /// </summary>
        public override TerminalCollection Outputs
        {
            get { return m_outputs; }
        }

        /// <summary>
        /// Gets the Parameters Terminal Collection.
        /// </summary>
        public override TerminalCollection Parameters
        {
            get { return m_parameters; }
        }


        /// <summary>
        /// Evaluate method.
        /// </summary>
        /// <param name="environment">Environment instance.</param>
        public override void Evaluate(FBD.Environment environment)
        {
            DateTime tmeAktuellerSonnenstand
                = (DateTime)Inputs[TERMINALNAME_INPUT].Variable.GetValue();
            double longitude
                = Convert.ToDouble(Parameters[TERMINALNAME_LONGITUDE].Variable.GetValue());
            double latitude
                = Convert.ToDouble(Parameters[TERMINALNAME_LATITUDE].Variable.GetValue());


            int year = tmeAktuellerSonnenstand.Year;
            int month = tmeAktuellerSonnenstand.Month;
            int day = tmeAktuellerSonnenstand.Day;
            // Seconds are dropped: 14:45:50 becomes 14.75.
            double h = (double)
                tmeAktuellerSonnenstand.Hour + ((double)tmeAktuellerSonnenstand.Minute / 60);
            // Offset of this machine's zone at the input date.
            // TimeSpan.TotalHours keeps fractional hours, so +05:30 gives 5.5.
            double zonestd
                = System.TimeZone.CurrentTimeZone.GetUtcOffset(tmeAktuellerSonnenstand).TotalHours;
            // Subtracting the zone offset gives the UTC hour, for example 14.75 at +02:00 becomes
            // 12.75. Results below 0 or above 24 are acceptable because FNday adds hour/24 as a
            // fraction of a day.
            double hour = h - zonestd;
            // Main variables

            double dayFNday = FNday(year, month, day, hour);

            // T is the sun's true longitude in radians. This call must come before the
            // sidereal-time step because it also sets L, RA and delta.
            double T = FNsun(dayFNday);

            // the ecliptic

            double obliqecliptic = 23.4393 * rads - 3.563E-7 * rads * dayFNday;

            // sidereal time
            double GMST0 = (L * degs / 15) + 12;
            // L in radians is turned into degrees and then into hours at 15° per hour, plus 12.
            // Adding the UTC hour and longitude/15 gives local sidereal time in hours.
            double SIDTIME = GMST0 + (double)hour
                                + (double)longitude /15;
            // hour angle
            double HA = 15 * SIDTIME - RA;

            // The hour angle is sidereal hours times 15, minus RA, both in degrees. It is then
            // converted to radians and folded into one turn.
            HA = FNrange(HA * rads);
            // Forms the sun's unit vector in the hour-angle/declination frame, overwriting the x
            // and y values FNsun left behind.
            x = Math.Cos(HA) * Math.Cos(delta);
            y = Math.Sin(HA) * Math.Cos(delta);
            z = Math.Sin(delta);
            // Rotates that vector by the latitude into the horizon frame; zhor is the sine of the
            // altitude.
            double xhor = x * Math.Sin(latitude * rads)
                            - z * Math.Cos(latitude * rads);
            double yhor = y;
            double zhor = x * Math.Cos(latitude * rads)
                            + z * Math.Sin(latitude * rads);
            // Math.Atan2 returns (-π, π], so adding π gives (0, 2π], and FNrange folds 2π back to
            // 0. Azimuth stays in radians until the output step.
            double azimuth = Math.Atan2(yhor, xhor) + pi;
            azimuth = FNrange(azimuth);
            // Altitude is converted to degrees here, unlike azimuth.
            double altitude = Math.Asin(zhor) * degs;

            // Right ascension, in radians within ±π, of the true longitude T, using the obliquity
            // computed above.
            double EoT = Math.Atan2(
                                    Math.Cos(obliqecliptic) * Math.Sin(T),
                                    Math.Cos(T)
                                    );

            // (L − EoT) is in radians; multiplying by degs and then by 4 gives minutes of time,
            // since 1° equals 4 minutes. For example, a difference of 0.01 rad gives 2.29 min, so
            // the value is 1437.7. A difference near 2π gives about 2.29 directly. The 1440 may
            // therefore add a whole day, which the > 24 checks below take back.
            double EquationOfTime = 1440 - ((L - EoT) * degs * 4);

            /////// Find the time of sunrise and sunset //////////

            // This function computes the half day (day in the 
            // meridian from sunrise to sunset

            double T0 = f0(latitude, delta);
            daylen = degs * T0 / 7.5;

            if (daylen < 0.0001)
            {
                daylen = 0.0;
            }

            // 12·T0/π turns the half-day arc from radians into hours, and 12 − longitude/15 +
            // zonestd is noon on the local clock. Example at latitude 50, declination 0, longitude
            // 14.4, zone +1 and a negligible equation-of-time term: T0 = 1.5881, so 12 − 6.066 + 1
            // − 0.96 = 5.974, about 05:58.
            double sunrise = 12 - 12 * T0 / pi + zonestd
                                - longitude / 15 + EquationOfTime / 60;

            double sunset = 12 + 12 * T0 / pi + zonestd
                                - longitude / 15 + EquationOfTime / 60;

            // the solar noon
            double solarNoon = sunrise + 12 * T0 / pi;
            double noonAltitude = (90.0 + ((delta * degs) - latitude));
            if (noonAltitude > 90.0)
            {
                noonAltitude = 180 - noonAltitude;
            }
            // if the time of sunrise is bigger than 24 hours

            solarNoon -= 24 * (solarNoon  > 24.0 ? 1 : 0);

            // Removes the extra day added through the 1440-minute term so that the hour lands on
            // the input's date.
            if (sunrise > 24.0)
            {
                sunrise -= 24.0;
            }
            if (sunset > 24.0)
            {
                sunset -= 24.0;
            }
            ///////// Final stage of the output values ////////

            DateTime tmeSunrise;
            DateTime tmeSunset;

            // Hours are counted from midnight of the input's date, so 6.25 gives 06:15 that day.
            tmeSunrise = tmeAktuellerSonnenstand.Date.AddHours(sunrise);
            tmeSunset = tmeAktuellerSonnenstand.Date.AddHours(sunset);

            // The comparisons are strict, so the flag is false at exactly sunrise or sunset.
            bool tmpIsSunShine
                = tmeAktuellerSonnenstand.Ticks > tmeSunrise.Ticks
                    && tmeAktuellerSonnenstand.Ticks < tmeSunset.Ticks;

            // output
            Outputs[TERMINALNAME_OUTPUT_SUNSHINE].Variable.SetBoolValue(tmpIsSunShine,
                    FBD.Variables.ValueAttributes.NowAndGood);

            // Sunrise and sunset are published as tick counts through SetInt64Value.
            Outputs[TERMINALNAME_OUTPUT_SUNRISE].Variable.SetInt64Value(
                        tmeSunrise.Ticks,
                        FBD.Variables.ValueAttributes.NowAndGood
                                                                       );
            Outputs[TERMINALNAME_OUTPUT_SUNSET].Variable.SetInt64Value(
                        tmeSunset.Ticks,
                        FBD.Variables.ValueAttributes.NowAndGood
                                                                      );
            // Azimuth is converted from radians to degrees only here.
            Outputs[TERMINALNAME_OUTPUT_AZIMUTH].Variable.SetDoubleValue(
                        azimuth * degs,
                        FBD.Variables.ValueAttributes.NowAndGood
                                                                        );

            Outputs[TERMINALNAME_OUTPUT_ALTITUDE].Variable.SetDoubleValue(
                        altitude,
                        FBD.Variables.ValueAttributes.NowAndGood
                                                                         );
        }

        /// <summary>
        /// Day number with fractional UT hours. For 2000-01-01 at 0h: −7·2000/4 = −3500, plus 275/9
        /// = 30, plus 1, plus 734000 gives 730531, minus 730530, which is 1.0.
        /// </summary>
        double  FNday(int y, int m, int d, double h)
        {
            // (m+9)/12 is 1 from March on and 0 for January and February. All divisions here are
            // integer divisions that truncate toward zero.
            int luku = -7 * (y + (int)((m + 9) / 12)) / 4
                        + 275 * m / 9 + d;

            luku = luku + (y * 367);
            return (double)luku - 730530 + h / 24.0;
        }
        double  FNrange(double x)
        {
            // b − (long)b is the signed fractional part, so a lies in (−2π, 2π) before the sign
            // fix. For example, 7 rad gives 0.717.
            double b = x / tpi;
            double a = tpi * (b - (long)(b));

            // A negative remainder is shifted up one turn, so −1 rad gives 5.283.
            if (a < 0)
            {
                a = tpi + a;
            }
            return a;
        }

        /// <summary>
        /// Returns the half-day arc in radians from sunrise to noon, with the sun's upper limb and
        /// refraction counted at the horizon.
        /// </summary>
        double  f0(double lat, double declin)
        {
            // Half the 0.53° diameter plus 34/60° gives about 0.832°, or 0.0145 rad.
            double fo = rads * (0.5 * SunDia + AirRefr);

            if (lat < 0.0)
                fo = -fo; // Southern hemisphere

            // At latitude 50 and declination 0 this gives tan(0.0145)·tan(50°) ≈ 0.0173.
            fo = Math.Tan(declin + fo) * Math.Tan(lat * rads);

            // Clamping keeps Math.Asin defined. A value of 1 yields an arc of π, putting sunrise
            // at 0 h and sunset at 24 h before corrections, while −1 yields 0, so sunrise and
            // sunset coincide at noon.
            if (fo > 0.99999)
                fo = 1.0; // to avoid overflow //
            if (fo < -0.99999)
                fo = -1.0;

            // At the equator with no dip the product is 0, which gives π/2, or 6 hours either side
            // of noon.
            fo= Math.Asin(fo) + pi / 2.0;

            return fo;
        }

        /// <summary>
        /// Computes the sun's position for day number d and returns its true longitude in radians,
        /// approximated from L and g. As side effects it stores L, g, RA and delta for Evaluate.
        /// </summary>
        double  FNsun(double d)
        {
            // w and meanAnomaly are in degrees and grow linearly with d.
            double w = 282.9404 + 4.70935E-5 * d;
            double meanAnomaly = 356.0470 + 0.9856002585 * d;

            // mean longitude of perihelion
            L = FNrange(w * rads + meanAnomaly * rads);
            // Sun's mean anomaly
            g = FNrange(meanAnomaly * rads);


            double currA, newLon;
            double entric = 0.016709 - 1.151E-9 * d;
            double oblecl = 23.4393 * rads - 3.563E-7 * rads * d;
            double radiusVector;

            // First-order eccentric anomaly in degrees; the eccentricity term is scaled by degs so
            // it adds degrees to the mean anomaly.
            double E1 = meanAnomaly + degs * entric
                * Math.Sin(g) * (1.0 + entric * Math.Cos(g));
            E1 = degs * FNrange(E1 * rads);

            // Position in the orbital plane, written into the x and y fields.
            x = Math.Cos(E1 * rads) - entric;
            y = Math.Sin(E1 * rads) * Math.Sqrt(1.0 - entric * entric);

            radiusVector = Math.Sqrt(x * x + y * y); // distance
            // currA is the true anomaly in degrees, within ±180°, and adding w gives the ecliptic
            // longitude.
            currA = Math.Atan2(y, x) * degs;
            newLon = currA + w;
            // A single subtraction is enough while newLon stays below 720°.
            newLon -=  360*(newLon  > 360.0 ? 1 : 0);

            x = radiusVector * Math.Cos(newLon * rads);
            y = radiusVector * Math.Sin(newLon * rads);

            // obliquity of the ecliptic

            // rotate to equatorial coordinates

            double xequat = y * Math.Cos(oblecl);
            // Rotating by the obliquity turns the ecliptic y into equatorial y and z, since the
            // ecliptic z is 0.
            double yequat = y * Math.Sin(oblecl);

            // RA is in radians here; delta is the declination in radians and stays that way.
            RA = Math.Atan2(xequat, x);
            delta = Math.Atan2(yequat,
                    Math.Sqrt(x * x + xequat * xequat));

            // Evaluate subtracts RA from degrees, so it is converted here.
            RA *= degs;

            // Fourth Stage
            return FNrange((L) + 1.915 * rads * Math.Sin(g) + 0.02 * rads * Math.Sin(2.0 * g));
        }
        #region VirtualClone methods
        /// <summary>
        /// Creates a virtual clone of this node.
        /// </summary>
        /// <param name="guid">The identifier of the cloned node.</param>
        /// <returns>The cloned function node.</returns>
        public override FunctionNode VirtualClone(Guid guid)
        {
            // Create a new function node.
            T40_SolarCalculatorNode node = new T40_SolarCalculatorNode(guid);

            // copy this node's terminals to the new node.
            base.CopyTerminals(node);

            // return the clone.
            return node;
        }
        #endregion
    }
}
