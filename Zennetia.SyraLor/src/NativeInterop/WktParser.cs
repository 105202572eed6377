/*
 * Recursive-descent parser that reads well-known-text points, line strings and polygons, with an
 * optional z value, from a WktScanner and appends each finished geometry to WktObjects. Parse
 * primes the lookahead, then walks Wkt, WktObject and the unit methods. Each coordinate goes into
 * Points. A line string or ring drains Points into LineStrings, and a polygon drains LineStrings
 * into Polygons. The object method then moves entry 0 into WktObjects and clears its list. Errors
 * go to Errors, and parsing continues after them.
 */
namespace NativeInterop {
using System;
using System.Globalization;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geometry;
using Polygon = Zennetia.SyraLor.Geometry.Polygon;

//-------- Parser
		class WktParser {
	
	public const int EofKind = 0;
	public const int FloatKind = 1;
	/// <summary>
	/// Kinds above this are not grammar tokens, and Get skips them.
	/// </summary>
	public const int ErrorKindLimit = 12;

	const bool _T = true;
	const bool _x = false;
	const int minErrDist = 2;
	
	public WktScanner Lexer;
	public ErrorReporter Errors;
	public Token PreviousToken; // last recognized token
	public Token CurrentToken; // lookahead token
	/// <summary>
	/// Counts the tokens read since the last error. A new error is reported only once this reaches
	/// minErrDist (2), which damps cascades. It starts at 2 so the first error is always shown.
	/// </summary>
	int errDist = minErrDist;
	
		public List<Object> WktObjects = new List<Object>(); 	
	public List<Polygon> Polygons = new List<Polygon>();
	public  List<LineString> LineStrings = new List<LineString>();
	//for point,linestring and polygon.
	public  List<LatLon> Points = new List<LatLon>();

	public WktParser(WktScanner lexer) {
		this.Lexer = lexer;
		Errors = new ErrorReporter();
	}

	/// <summary>
	/// Row 0 is true only for kind 0 (end of input). Row 1 is true for kinds 2 and 6 to 10, the
	/// keywords that start a geometry. StartOf uses these rows during recovery.
	/// </summary>
	static readonly bool[,] set = {
		{_T,_x,_x,_x, _x,_x,_x,_x, _x,_x,_x,_x, _x,_x},
		{_x,_x,_T,_x, _x,_x,_T,_T, _T,_T,_T,_x, _x,_x}

	};

	void SynErr (int n) {
		if (errDist >= minErrDist) Errors.SyntaxError(CurrentToken.Line, CurrentToken.Column, n);
		errDist = 0;
	}

	public void ReportSemanticError (string msg) {
		if (errDist >= minErrDist) Errors.SemanticError(PreviousToken.Line, PreviousToken.Column, msg);
		errDist = 0;
	}
	
	void Get () {
		for (;;) {
			PreviousToken = CurrentToken;
			CurrentToken = Lexer.NextToken();
			// A token whose kind exceeds ErrorKindLimit is discarded and CurrentToken is restored,
			// so PreviousToken and CurrentToken only ever hold grammar tokens.
			if (CurrentToken.Kind <= ErrorKindLimit) { ++errDist; break; }

			CurrentToken = PreviousToken;
		}
	}

	void Expect (int n) {
		// On a mismatch nothing is consumed, and the parser goes on as if the token were present.
		if (CurrentToken.Kind==n) Get(); else { SynErr(n); }
	}

	bool StartOf (int s) {
		return set[s, CurrentToken.Kind];
	}

	void ExpectWeak (int n, int follow) {
		if (CurrentToken.Kind == n) Get();
		else {
			SynErr(n);
			while (!StartOf(follow)) Get();
		}
	}


	/// <summary>
	/// Returns true after consuming separator n, and false when the lookahead already starts
	/// another repetition. Otherwise it reports, skips to a follower (end of input included) and
	/// returns whether that token starts syFol.
	/// </summary>
	bool WeakSeparator(int n, int syFol, int repFol) {
		if (CurrentToken.Kind == n) {Get(); return true;}
		else if (StartOf(repFol)) {return false;}
		else {
			SynErr(n);
			while (!(set[syFol, CurrentToken.Kind] || set[repFol, CurrentToken.Kind] || set[0,CurrentToken.Kind])) Get();
			return StartOf(syFol);
		}
	}

	
	void Wkt() {
		WktObject(); 
		while (CurrentToken.Kind == 7 || CurrentToken.Kind == 9 || CurrentToken.Kind == 2 || CurrentToken.Kind == 8 || CurrentToken.Kind == 10 || CurrentToken.Kind == 6) {
			WktObject();
		}
	}
//--------------point,linestring and polygon 
	void WktObject() {
		switch (CurrentToken.Kind) {
		case 7: {
			LineStringObject();
			break;
		}
		case 9: {
			PolygonObject();
			break;
		}
		case 2: {
			PointObject();
			break;
		}
		case 8: {
			LineStringObject3D();
			break;
		}
		case 10: {
			PolygonObject3D();
			break;
		}
		case 6: {
			PointObject3D();
			break;
		}
		default: SynErr(13); break;
		}
	}

	void LineStringObject() {
		Expect(7);
		// After the keyword comes either "z" and a 3D body, or "(" and a 2D body whose points may
		// still carry a z value.
		if (CurrentToken.Kind == 3 || CurrentToken.Kind == 4) {
			if (CurrentToken.Kind == 3) {
				Get();
				LineStringUnit3D();
			} else {
				LineStringUnit();
			}
		}
		WktObjects.Add(LineStrings[0]); LineStrings.Clear(); 
	}

	void PolygonObject() {
		Expect(9);
		if (CurrentToken.Kind == 3 || CurrentToken.Kind == 4) {
			if (CurrentToken.Kind == 3) {
				Get();
				PolygonUnit3D();
			} else {
				PolygonUnit();
			}
		}
		WktObjects.Add(Polygons[0]); Polygons.Clear(); 
	}

	void PointObject() {
		Expect(2);
		if (CurrentToken.Kind == 3 || CurrentToken.Kind == 4) {
			if (CurrentToken.Kind == 3) {
				Get();
				Expect(4);
				UIntDouble3D();
				Expect(5);
			} else {
				// Kind 4 is already known here, so Get consumes "(" directly.
				Get();
				UIntDouble();
				Expect(5);
			}
		}
		WktObjects.Add(Points[0]); Points.Clear(); 
	}

	void LineStringObject3D() {
		Expect(8);
		LineStringUnit3D();
		WktObjects.Add(LineStrings[0]);LineStrings.Clear(); 
	}

	void PolygonObject3D() {
		Expect(10);
		PolygonUnit3D();
		WktObjects.Add(Polygons[0]);Polygons.Clear(); 
	}

	void PointObject3D() {
		Expect(6);
		Expect(4);
		UIntDouble3D();
		Expect(5);
		WktObjects.Add(Points[0]);Points.Clear(); 
	}

	void UIntDouble3D() {
		Expect(1);
		// The first number is longitude and the second is latitude, parsed with the invariant
		// culture so "." is the decimal point. For example, "(10.5 47.2 3)" gives LatLon(47.2,
		// 10.5, 3).
		double  lon = double.Parse(PreviousToken.Text,NumberFormatInfo.InvariantInfo); 
		Expect(1);
		double  lat = double.Parse(PreviousToken.Text,NumberFormatInfo.InvariantInfo); 
		Expect(1);
		// The z value is parsed as an unsigned integer, with no culture argument.
		uint zLevel=uint.Parse(PreviousToken.Text);
		 Points.Add(new LatLon(lat,lon,zLevel));  
	}

	void UIntDouble() {
		Expect(1);
		double  lon = double.Parse(PreviousToken.Text,NumberFormatInfo.InvariantInfo); 
		Expect(1);
		double  lat = double.Parse(PreviousToken.Text,NumberFormatInfo.InvariantInfo); 
		// A third number becomes the z value. A ")" or "," ends a 2D point. Anything else is error
		// 14, and no point is added.
		if (CurrentToken.Kind == 1) {
			Get();
			uint zLevel=uint.Parse(PreviousToken.Text);
			 Points.Add(new LatLon(lat,lon,zLevel));  
		} else if (CurrentToken.Kind == 5 || CurrentToken.Kind == 11) {
			  Points.Add(new LatLon(lat,lon));  
		} else SynErr(14);
	}

	void LineStringUnit3D() {
		// Requires at least two coordinates: one, a comma, then another.
		Expect(4);
		UIntDouble3D();
		Expect(11);
		UIntDouble3D();
		while (CurrentToken.Kind == 11) {
			Get();
			UIntDouble3D();
		}
		Expect(5);
		// Copies the collected points into one LineString and empties Points for the next line.
		LineStrings.Add(new LineString(Points.ToArray()));
		 Points.Clear(); 
	}

	void LineStringUnit() {
		Expect(4);
		UIntDouble();
		Expect(11);
		UIntDouble();
		while (CurrentToken.Kind == 11) {
			Get();
			UIntDouble();
		}
		Expect(5);
		LineStrings.Add(new LineString(Points.ToArray()));
		 Points.Clear(); 
	}

	void PolygonUnit3D() {
		Expect(4);
		// Each ring is a line string. The rings accumulate in LineStrings until the closing ")".
		LineStringUnit3D();
		while (CurrentToken.Kind == 11) {
			Get();
			LineStringUnit3D();
		}
		Expect(5);
		Polygons.Add(new Polygon(LineStrings.ToArray()));
		LineStrings.Clear(); 
	}

	void PolygonUnit() {
		Expect(4);
		LineStringUnit();
		while (CurrentToken.Kind == 11) {
			Get();
			LineStringUnit();
		}
		Expect(5);
		Polygons.Add(new Polygon(LineStrings.ToArray()));
		LineStrings.Clear(); 
	}
	
	
//Parser definition
	
	public void Parse() {
		// Placeholder token, so the first Get has a non-null token to move into PreviousToken.
		CurrentToken = new Token();
		CurrentToken.Text = "";		
		Get();
		Wkt();
		// Kind 0 requires end of input after the last object.
		Expect(0);

	}
} // end Parser
}
