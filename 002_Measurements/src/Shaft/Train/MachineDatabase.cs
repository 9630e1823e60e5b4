/*
 * Builds and holds a fixed in-memory catalog of machine definitions, shared through one lazily
 * created instance. The first read of Instance runs the private constructor, which calls ReInit.
 * ReInit empties the public machines list and adds eighteen MachineDef entries, each built from an
 * integer key and an array of MachineSubDef values. Each sub-definition takes an Orientation, an
 * integer count, a relative .png path, a CouplingMode and an array of MPoint coordinates. Nothing
 * here searches the list: callers read it directly, and another ReInit call discards any changes
 * they made.
 */
using Measurements.Common;
using Measurements.Shaft.Train;
using System.Collections.Generic;

namespace Measurements.Shaft.Train
{
    /// <summary>
    /// Only one object of this class is ever created, because the constructor is private and
    /// Instance caches the object it makes. Every caller that goes through Instance therefore reads
    /// and writes the same machines list.
    /// </summary>
    public class MachineDatabase
    {
        /// <summary>
        /// Holds the shared object. It stays null until the first read of Instance and then keeps
        /// that object for the rest of the run.
        /// </summary>
        static MachineDatabase instance;
        /// <summary>
        /// Returns the one shared catalog, creating it on first use, so nothing is built until some
        /// code asks for it.
        /// </summary>
        public static MachineDatabase Instance
        {
            get
            {
                // The object is built only while the field is still null. Every later read returns
                // the same object, so its list is filled only once unless ReInit is called
                // explicitly.
                if (instance == null)
                {
                    instance = new MachineDatabase();
                }

                return instance;
            }
        }

        /// <summary>
        /// The catalog itself. It is a public, mutable field, so callers can add, remove or reorder
        /// entries, and those edits last until ReInit runs again. Entry order follows the order of
        /// the Add calls below, so any code that refers to an entry by its index depends on that
        /// order.
        /// </summary>
        public List<MachineDef> machines = new List<MachineDef>();

        /// <summary>
        /// Private, so Instance is the only way to get an object. The constructor fills the list
        /// before returning, so the first caller of Instance already sees all eighteen entries.
        /// </summary>
        private MachineDatabase()
        {
            // Without this call the shared object would start with an empty list, because the
            // field initializer only creates the list.
            ReInit();
        }
        /// <summary>
        /// Restores the catalog to its built-in contents. It clears and refills the same List
        /// object rather than assigning a new one, so code that kept a reference to machines sees
        /// the refreshed entries. Repeated keys are not checked: 6504 and 6508 are each added
        /// twice, and both copies stay in the list.
        /// </summary>
        public void ReInit()
        {
            // Clearing first keeps repeated calls from piling up entries. Two calls still leave
            // eighteen entries, not thirty-six.
            machines.Clear();
            // Key 6510, with twelve sub-definitions that set the pattern most entries follow.
            // Vertical points share one y value (211). Horizontal points repeat the same x values
            // on two rows (y 35 and 220), so a count of 2 gives four points and a count of 3 gives
            // six. Perspective points run along a slanted line, such as from (224,168) to
            // (141,223). In the count-3 side view, the middle x of 150 sits near the midpoint of
            // 76 and 220, which is (76+220)/2 = 148.
            machines.Add(new MachineDef(6510, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical, 2, "shaft_train\\motor_feet2_side.png", CouplingMode.Left, new MPoint[] { new MPoint(76, 211), new MPoint(220, 211) }),
                new MachineSubDef(Orientation.Vertical, 3, "shaft_train\\motor_feet3_side.png", CouplingMode.Left, new MPoint[] {  new MPoint(76, 211), new MPoint(150, 211), new MPoint(220, 211) }),
                new MachineSubDef(Orientation.Vertical,-1, "shaft_train\\motor_feet_side.png", CouplingMode.Left, new MPoint[] {  new MPoint(76, 211), new MPoint(220, 211)   }),
                new MachineSubDef(Orientation.Horizontal, 2, "shaft_train\\motor_feet2_top.png", CouplingMode.Left, new MPoint[] { new MPoint(76, 35), new MPoint(220, 35), new MPoint(76, 220), new MPoint(220, 220) }),
                new MachineSubDef(Orientation.Horizontal, 3, "shaft_train\\motor_feet3_top.png", CouplingMode.Left, new MPoint[] { new MPoint(76, 35), new MPoint(150, 35), new MPoint(223, 35), new MPoint(76, 220), new MPoint(150, 220), new MPoint(223, 220) }),
                new MachineSubDef(Orientation.Horizontal, -1, "shaft_train\\motor_feet_top.png", CouplingMode.Left, new MPoint[] { new MPoint(76, 35), new MPoint(220, 35), new MPoint(76, 220), new MPoint(220, 220) }),
                new MachineSubDef( Orientation.Perspective, 2, "shaft_ax3\\motor_right_feet2.png", CouplingMode.Right, new MPoint[] { new MPoint(224, 168), new MPoint(141, 223)}),
                new MachineSubDef( Orientation.Perspective, 3, "shaft_ax3\\motor_right_feet3.png", CouplingMode.Right, new MPoint[] { new MPoint(225, 168), new MPoint(185, 195), new MPoint(142, 223) }),
                new MachineSubDef( Orientation.Perspective, 2, "shaft_ax3\\motor_left_feet2.png", CouplingMode.Left, new MPoint[] { new MPoint(133, 193), new MPoint(196, 150) }),
                new MachineSubDef( Orientation.Perspective, 3, "shaft_ax3\\motor_left_feet3.png", CouplingMode.Left, new MPoint[] { new MPoint(133, 193), new MPoint(164, 170), new MPoint(196, 150) }),
                new MachineSubDef( Orientation.Perspective, -1, "shaft_ax3\\motor_right_feet.png", CouplingMode.Right, new MPoint[] { new MPoint(224, 168), new MPoint(141, 223)}),
                new MachineSubDef( Orientation.Perspective, -1, "shaft_ax3\\motor_left_feet.png", CouplingMode.Left, new MPoint[] { new MPoint(133, 193), new MPoint(196, 150) })
            }));
            // First of two entries keyed 6504. This one lands at index 1 and the other at index 7.
            // It has only count 2 and count -1 variants, with no count 3. Every flat view uses
            // CouplingMode.Right. Each -1 entry repeats the points of the matching count-2 entry:
            // (65,211) and (106,211) in the side view, and rows at y 31 and 223 in the top view.
            machines.Add(new MachineDef(6504, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical, 2, "shaft_train\\pump_feet2_side.png", CouplingMode.Right, new MPoint[] { new MPoint(65, 211), new MPoint(106,211) }),
                new MachineSubDef(Orientation.Vertical, -1, "shaft_train\\pump_feet_side.png", CouplingMode.Right, new MPoint[] {  new MPoint(65, 211), new MPoint(106,211)}), //avstand 109 -65 = 44, 44/2 = 22, 65 -22 = 44
                new MachineSubDef(Orientation.Horizontal, 2, "shaft_train\\pump_feet2_top.png", CouplingMode.Right, new MPoint[] { new MPoint(68,31), new MPoint(109,31), new MPoint(68,223),new MPoint(109,223) }),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Horizontal, -1, "shaft_train\\pump_feet_top.png", CouplingMode.Right, new MPoint[] { new MPoint(68,31), new MPoint(109,31), new MPoint(68,223), new MPoint(109,223) }),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Perspective, 2, "shaft_ax3\\pump_right_feet2.png", CouplingMode.Right, new MPoint[] { new MPoint(178, 191), new MPoint(151, 206) }),
                new MachineSubDef(Orientation.Perspective, 2, "shaft_ax3\\pump_left_feet2.png", CouplingMode.Left, new MPoint[] { new MPoint(173, 167), new MPoint(194, 155) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\pump_right_feet.png", CouplingMode.Right, new MPoint[] { new MPoint(178, 191), new MPoint(151, 206) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\pump_left_feet.png", CouplingMode.Left, new MPoint[] { new MPoint(173, 167), new MPoint(194, 155) })
            }));
            // Key 6505. All six flat views use CouplingMode.Both, while the perspective views are
            // split into Left and Right images with matching modes. Top-view rows sit at y 34 and
            // 218. In the count-3 variants the middle column is x 127 in the side view and x 128
            // in the top view, close to the midpoint of 70 and 182 or 184.
            machines.Add(new MachineDef(6505, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical, 2,  "shaft_train\\Gear_feet2_side.png", CouplingMode.Both, new MPoint[] { new MPoint(70, 211), new MPoint(182,211) }),
                new MachineSubDef(Orientation.Vertical, 3, "shaft_train\\Gear_feet3_side.png", CouplingMode.Both, new MPoint[] {  new MPoint(70, 211), new MPoint(127,211), new MPoint(182,211) }),
                new MachineSubDef(Orientation.Vertical,-1, "shaft_train\\Gear_feet_side.png", CouplingMode.Both, new MPoint[] {  new MPoint(70, 211), new MPoint(182,211) }),
                new MachineSubDef(Orientation.Horizontal, 2, "shaft_train\\Gear_feet2_top.png", CouplingMode.Both, new MPoint[] { new MPoint(70, 34), new MPoint(184,34), new MPoint(70,218),new MPoint(184,218)}),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Horizontal, 3, "shaft_train\\Gear_feet3_top.png", CouplingMode.Both, new MPoint[] { new MPoint(70, 34), new MPoint(128,34), new MPoint(184,34), new MPoint(70,218), new MPoint(128,218), new MPoint(184,218)}),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Horizontal, -1, "shaft_train\\Gear_feet_top.png", CouplingMode.Both, new MPoint[] { new MPoint(70, 34), new MPoint(184,34), new MPoint(70,218),new MPoint(184,218)}),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Perspective, 2, "shaft_ax3\\gear_right_feet2.png", CouplingMode.Right, new MPoint[] { new MPoint(225, 170), new MPoint(156, 216) }),
                new MachineSubDef(Orientation.Perspective, 2, "shaft_ax3\\gear_left_feet2.png", CouplingMode.Left, new MPoint[] { new MPoint(137, 195), new MPoint(192, 159) }),
                new MachineSubDef(Orientation.Perspective, 3, "shaft_ax3\\gear_right_feet3.png", CouplingMode.Right, new MPoint[] {new MPoint(225,170 ),new MPoint(192,194 ),new MPoint(156,216)}),
                new MachineSubDef(Orientation.Perspective, 3, "shaft_ax3\\gear_left_feet3.png", CouplingMode.Left, new MPoint[] {new MPoint(137, 195 ),new MPoint(164,177 ),new MPoint(192,159)}),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\gear_right_feet.png", CouplingMode.Right, new MPoint[] { new MPoint(225, 170), new MPoint(156, 216) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\gear_left_feet.png", CouplingMode.Left, new MPoint[] { new MPoint(137, 195), new MPoint(192, 159) })
            })); // utstick left = 6, utsitck right = 17
            // Key 6506, whose three sub-definitions all have count 0 and empty point arrays. A
            // single Orientation.Both entry covers the flat views here, where other keys have
            // separate Vertical and Horizontal entries. Code reading these entries must handle an
            // MPoint array of length zero.
            machines.Add(new MachineDef(6506, new MachineSubDef[] {
                new MachineSubDef(Orientation.Both,0, "shaft_train\\shaft.png", CouplingMode.Right, new MPoint[0]),
                new MachineSubDef(Orientation.Perspective, 0, "shaft_ax3\\shaft_left.png", CouplingMode.Left, new MPoint[0]), //bildssx= 344
                new MachineSubDef( Orientation.Perspective, 0, "shaft_ax3\\shaft_right.png", CouplingMode.Right, new MPoint[0])
            }));

            // Key 6507, the only key with count 1 variants, and it has no -1 entries. A count-1
            // side view holds one point (128,211). The count-1 top view holds two points with the
            // same x of 128 at y 36 and 212. This follows the two-row rule, so the number of
            // top-view points is twice the count.
            machines.Add(new MachineDef(6507, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical,1, "shaft_train\\Bearing_feet1_side.png", CouplingMode.Both, new MPoint[] { new MPoint(128, 211)}),
                new MachineSubDef(Orientation.Vertical,2, "shaft_train\\Bearing_feet2_side.png", CouplingMode.Both, new MPoint[] {  new MPoint(75, 211), new MPoint(180, 211) }),
                new MachineSubDef(Orientation.Horizontal,1, "shaft_train\\Bearing_feet1_top.png", CouplingMode.Both, new MPoint[] { new MPoint(128, 36), new MPoint(128, 212) }), //209-101 =108, 108/2 = 54, 155 -54
                new MachineSubDef(Orientation.Horizontal,2, "shaft_train\\Bearing_feet2_top.png", CouplingMode.Both, new MPoint[] { new MPoint(74, 36), new MPoint(180, 36), new MPoint(74, 212), new MPoint(180, 212) }),
                new MachineSubDef(Orientation.Perspective,1, "shaft_ax3\\bearing_left_feet1.png", CouplingMode.Left, new MPoint[] { new MPoint(162, 170)}),
                new MachineSubDef(Orientation.Perspective,1, "shaft_ax3\\bearing_right_feet1.png", CouplingMode.Right, new MPoint[] { new MPoint(191, 191)}),
                new MachineSubDef(Orientation.Perspective,2, "shaft_ax3\\bearing_left_feet2.png", CouplingMode.Left, new MPoint[] { new MPoint(139, 195), new MPoint(188, 162)}),
                new MachineSubDef(Orientation.Perspective,2, "shaft_ax3\\bearing_right_feet2.png", CouplingMode.Right, new MPoint[] {new MPoint(222,170), new MPoint(158,212)})
            })); //Vanligtt: 240 bildhöjd - 224 fötternas botten stabil maskin

            // Key 6509, with four sub-definitions, all count 0 with no points. Unlike 6506, it
            // gives separate Vertical and Horizontal entries and two perspective entries, with the
            // left image paired with Left and the right image with Right.
            machines.Add(new MachineDef(6509, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical,0, "shaft_train\\Turbin_side.png", CouplingMode.Right, new MPoint[0]),
                new MachineSubDef(Orientation.Horizontal,0, "shaft_train\\Turbine_top.png", CouplingMode.Right, new MPoint[0]),
                new MachineSubDef(Orientation.Perspective,0, "shaft_ax3\\turbine_left.png", CouplingMode.Left, new MPoint[0]),
                new MachineSubDef(Orientation.Perspective,0, "shaft_ax3\\turbine_right.png", CouplingMode.Right, new MPoint[0])
            }));

            // Key 6503, which spans the widest x range among the flat views, from 58 to 229. Its
            // top-view rows are at y 29 and 225. The count-3 middle column is x 143 in the side
            // view and x 141 in the top view, both near (58+229)/2 = 143.5. The perspective
            // right-side points reach y 232.
            machines.Add(new MachineDef(6503, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical,2, "shaft_train\\Diesel_feet2_side.png", CouplingMode.Left, new MPoint[]{ new MPoint(58, 211), new MPoint(229,211) }),
                new MachineSubDef(Orientation.Vertical,3, "shaft_train\\Diesel_feet3_side.png", CouplingMode.Left, new MPoint[]{  new MPoint(58, 211), new MPoint(143,211), new MPoint(229,211) }),
                new MachineSubDef(Orientation.Vertical,-1, "shaft_train\\Diesel_feet_side.png", CouplingMode.Left, new MPoint[] {  new MPoint(58, 211), new MPoint(229,211)}),
                new MachineSubDef(Orientation.Horizontal,2, "shaft_train\\Diesel_feet2_top.png", CouplingMode.Left, new MPoint[] { new MPoint(58, 29), new MPoint(229,29), new MPoint(58,225),new MPoint(229,225)}),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Horizontal,3, "shaft_train\\Diesel_feet3_top.png", CouplingMode.Left, new MPoint[] { new MPoint(58,29), new MPoint(141,29), new MPoint(229,29),new MPoint(58, 225), new MPoint(141, 225), new MPoint(229, 225)}),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Horizontal,-1, "shaft_train\\Diesel_feet_top.png", CouplingMode.Left, new MPoint[] { new MPoint(58, 29), new MPoint(229,29), new MPoint(58,225),new MPoint(229,225)}),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Perspective,2, "shaft_ax3\\diesel_left_feet2.png", CouplingMode.Left, new MPoint[]{new MPoint(132,204 ),new MPoint(210,151)}),
                new MachineSubDef(Orientation.Perspective,2, "shaft_ax3\\diesel_right_feet2.png", CouplingMode.Right, new MPoint[]{new MPoint(234,165 ),new MPoint(132,232)}),
                new MachineSubDef(Orientation.Perspective,3, "shaft_ax3\\diesel_left_feet3.png", CouplingMode.Left, new MPoint[]{new MPoint(132,204 ),new MPoint(170,174 ),new MPoint(210, 151)}),
                new MachineSubDef(Orientation.Perspective,3, "shaft_ax3\\diesel_right_feet3.png", CouplingMode.Right, new MPoint[]{new MPoint(234,165 ),new MPoint(184,198 ),new MPoint(132,232)}),
                new MachineSubDef(Orientation.Perspective,-1, "shaft_ax3\\diesel_left_feet.png", CouplingMode.Left, new MPoint[]{new MPoint(132,204 ),new MPoint(210,151)}),
                new MachineSubDef(Orientation.Perspective,-1, "shaft_ax3\\diesel_right_feet.png", CouplingMode.Right, new MPoint[]{new MPoint(234,165 ),new MPoint(132,232)})
            })); //utstick left = 6, utsitck right = 17
            
            // Second entry keyed 6504, at index 7, with different images and coordinates from the
            // first. The side-view points sit at y 175 and the top-view rows at y 62 and 193, so
            // the feet are placed higher than the y 211 used by most keys. Perspective views have
            // count 2 and -1 only.
            machines.Add(new MachineDef(6504, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical, 2, "shaft_train\\Pumplong_feet2_side.png", CouplingMode.Right, new MPoint[] { new MPoint(71, 175), new MPoint(184,175) }),
                new MachineSubDef(Orientation.Vertical, 3, "shaft_train\\Pumplong_feet3_side.png", CouplingMode.Right, new MPoint[] { new MPoint(71, 175), new MPoint(128, 175), new MPoint(184, 175) }),
                new MachineSubDef(Orientation.Vertical,-1,  "shaft_train\\Pumplong_feet_side.png", CouplingMode.Right, new MPoint[] {new MPoint(71, 175), new MPoint(184,175) }), //avstand 109 -65 = 44, 44/2 = 22, 65 -22 = 44
                new MachineSubDef(Orientation.Horizontal, 2, "shaft_train\\Pumplong_feet2_top.png", CouplingMode.Right, new MPoint[] { new MPoint(71,62), new MPoint(184,62), new MPoint(71,193),new MPoint(184,193) }),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Horizontal,3, "shaft_train\\Pumplong_feet3_top.png", CouplingMode.Right, new MPoint[] { new MPoint(71, 62), new MPoint(128,62), new MPoint(184,62), new MPoint(71,193), new MPoint(128, 193), new MPoint(184, 193) }),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Horizontal,-1, "shaft_train\\Pumplong_feet_top.png", CouplingMode.Right, new MPoint[] { new MPoint(71,62), new MPoint(184,62), new MPoint(71,193),new MPoint(184,193) }),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Perspective, 2, "shaft_ax3\\pumplong_left_feet2.png", CouplingMode.Left, new MPoint[] { new MPoint(149, 183), new MPoint(186, 159) }),
                new MachineSubDef(Orientation.Perspective, 2, "shaft_ax3\\pumplong_right_feet2.png", CouplingMode.Right, new MPoint[] { new MPoint(206, 172), new MPoint(161, 202) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\pumplong_left_feet.png", CouplingMode.Left, new MPoint[] { new MPoint(149, 183), new MPoint(186, 159) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\pumplong_right_feet.png", CouplingMode.Right, new MPoint[] { new MPoint(206, 172), new MPoint(161, 202) })
            }));
            // First entry keyed 6508, at index 8. Its flat views use CouplingMode.Both with x
            // columns 70, 128 and 182, and top-view rows at y 34 and 222. The count-3 perspective
            // points differ slightly from the count-2 ones, for example (140,196) instead of
            // (138,194) at the first foot.
            machines.Add(new MachineDef(6508, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical, 2, "shaft_train\\Machine_feet2_side.png", CouplingMode.Both, new MPoint[] { new MPoint(70, 211), new MPoint(182, 211) }),
                new MachineSubDef(Orientation.Vertical, 3, "shaft_train\\Machine_feet3_side.png", CouplingMode.Both, new MPoint[] {  new MPoint(70, 211), new MPoint(128, 211), new MPoint(182, 211) }),
                new MachineSubDef(Orientation.Vertical,-1, "shaft_train\\Machine_feet_side.png", CouplingMode.Both, new MPoint[] {new MPoint(70, 211), new MPoint(182, 211) }),
                new MachineSubDef(Orientation.Horizontal, 2, "shaft_train\\Machine_feet2_top.png", CouplingMode.Both, new MPoint[] { new MPoint(70, 34), new MPoint(182,34), new MPoint(70, 222), new MPoint(182, 222) }),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Horizontal, 3, "shaft_train\\Machine_feet3_top.png", CouplingMode.Both, new MPoint[] { new MPoint(70, 34),  new MPoint(128, 34),  new MPoint(182, 34),new MPoint(70, 222),  new MPoint(128, 222),  new MPoint(182, 222) }),
                new MachineSubDef(Orientation.Horizontal,-1, "shaft_train\\Machine_feet_top.png", CouplingMode.Both, new MPoint[] { new MPoint(70, 34), new MPoint(182,34), new MPoint(70,222), new MPoint(182,222) }),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef( Orientation.Perspective,2, "shaft_ax3\\machine_left_feet2.png", CouplingMode.Left, new MPoint[] { new MPoint(138, 194), new MPoint(193,158) }),
                new MachineSubDef( Orientation.Perspective,2, "shaft_ax3\\machine_right_feet2.png", CouplingMode.Right, new MPoint[] { new MPoint(223, 166), new MPoint(153,212) }),
                new MachineSubDef( Orientation.Perspective,3, "shaft_ax3\\machine_left_feet3.png", CouplingMode.Left, new MPoint[] { new MPoint(140, 196), new MPoint(168, 177), new MPoint(195,158 ) }),
                new MachineSubDef( Orientation.Perspective,3, "shaft_ax3\\machine_right_feet3.png", CouplingMode.Right, new MPoint[] { new MPoint(223, 167), new MPoint(189, 189), new MPoint(154,212) }),
                new MachineSubDef( Orientation.Perspective,-1, "shaft_ax3\\machine_left_feet.png", CouplingMode.Left, new MPoint[] { new MPoint(138, 194), new MPoint(193,158) }),
                new MachineSubDef( Orientation.Perspective,-1, "shaft_ax3\\machine_right_feet.png", CouplingMode.Right, new MPoint[] { new MPoint(223, 166), new MPoint(153,212) })
            }));

            // Second entry keyed 6508, at index 9. Its flat views use CouplingMode.Left and images
            // whose names end in end or left. Here the -1 side view lists three points and the -1
            // top view six, where the previous entry lists two and four. The left perspective
            // images are the same paths as in the previous entry, but the right ones are the
            // machineA_ images.
            machines.Add(new MachineDef(6508, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical, 2, "shaft_train\\Machine_left_side.png", CouplingMode.Left, new MPoint[] { new MPoint(70, 211), new MPoint(182, 211) }),
                new MachineSubDef(Orientation.Vertical, 3, "shaft_train\\Machine_feet3_sideend.png", CouplingMode.Left, new MPoint[] {  new MPoint(70, 211), new MPoint(128, 211), new MPoint(182, 211) }),
                new MachineSubDef(Orientation.Vertical,-1, "shaft_train\\Machine_feet_sideend.png", CouplingMode.Left, new MPoint[] {new MPoint(70, 211), new MPoint(128, 211), new MPoint(182, 211) }),
                new MachineSubDef(Orientation.Horizontal, 2, "shaft_train\\Machine_left_top.png", CouplingMode.Left, new MPoint[] { new MPoint(70, 34), new MPoint(182,34), new MPoint(70, 222), new MPoint(182, 222) }),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Horizontal, 3, "shaft_train\\Machine_feet3_topend.png", CouplingMode.Left, new MPoint[] { new MPoint(70, 34),  new MPoint(128, 34),  new MPoint(182, 34),new MPoint(70, 222),  new MPoint(128, 222),  new MPoint(182, 222) }),
                new MachineSubDef(Orientation.Horizontal, -1, "shaft_train\\Machine_feet_topend.png", CouplingMode.Left, new MPoint[] { new MPoint(70, 34), new MPoint(128, 34), new MPoint(182, 34), new MPoint(70, 222), new MPoint(128, 222), new MPoint(182, 222) }),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
                new MachineSubDef(Orientation.Perspective,2, "shaft_ax3\\machine_left_feet2.png", CouplingMode.Left, new MPoint[] { new MPoint(138, 194), new MPoint(193,158) }),
                new MachineSubDef(Orientation.Perspective,2, "shaft_ax3\\machineA_right_feet2.png", CouplingMode.Right, new MPoint[] { new MPoint(223, 166), new MPoint(153,212) }),
                new MachineSubDef(Orientation.Perspective,3, "shaft_ax3\\machine_left_feet3.png", CouplingMode.Left, new MPoint[] { new MPoint(140, 196), new MPoint(168, 177), new MPoint(195,158 ) }),
                new MachineSubDef(Orientation.Perspective,3, "shaft_ax3\\machineA_right_feet3.png", CouplingMode.Right, new MPoint[] { new MPoint(223, 167), new MPoint(189, 189), new MPoint(154,212) }),
                new MachineSubDef(Orientation.Perspective,-1, "shaft_ax3\\machine_left_feet.png", CouplingMode.Left, new MPoint[] { new MPoint(138, 194), new MPoint(193,158) }),
                new MachineSubDef(Orientation.Perspective,-1, "shaft_ax3\\machineA_right_feet.png", CouplingMode.Right, new MPoint[] { new MPoint(223, 166), new MPoint(153,212) })
            }));
			
			 // Key 7012, with count 2 variants only, one per view. Its coordinates copy those of
			 // the count-2 entries for key 6508, such as (70,211), (182,211) and the perspective
			 // pairs (138,194)-(193,158) and (223,166)-(153,212). Only the image paths and
			 // coupling modes differ.
			 machines.Add(new MachineDef(7012, new MachineSubDef[] {
								new MachineSubDef(Orientation.Vertical,2, "shaft_train\\Spindle_side.png", CouplingMode.Left, new MPoint[] { new MPoint(70, 211), new MPoint(182, 211) }),
								new MachineSubDef(Orientation.Horizontal, 2, "shaft_train\\Spindle_top.png", CouplingMode.Left, new MPoint[] { new MPoint(70, 34), new MPoint(182,34), new MPoint(70, 222), new MPoint(182, 222) }),//ned 223 75 148 , ned 148/2 = 74, 223-74 =149
								new MachineSubDef(Orientation.Perspective, 2, "shaft_ax3\\spindle_left_feet2.png", CouplingMode.Left, new MPoint[] { new MPoint(138, 194), new MPoint(193,158) }),
								new MachineSubDef(Orientation.Perspective, 2, "shaft_ax3\\spindle_right_feet2.png", CouplingMode.Right, new MPoint[] { new MPoint(223, 166), new MPoint(153,212) })
            }));
            // Key 6511, where every sub-definition has count -1. Both perspective entries list the
            // same two points (137,191) and (200,150), even though they use different images and
            // coupling modes. The top-view rows at y 62 and 193 match the second 6504 entry.
            machines.Add(new MachineDef(6511, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical,-1, "shaft_train\\Gearbevel_sideway_side.png", CouplingMode.Right, new MPoint[] { new MPoint(71, 183), new MPoint(184,183) }),
                new MachineSubDef(Orientation.Horizontal, -1, "shaft_train\\Gearbevel_sideway_top.png", CouplingMode.Right, new MPoint[] { new MPoint(71,62), new MPoint(184,62), new MPoint(71,193),new MPoint(184,193) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\gearbevel_sideways_left.png", CouplingMode.Left, new MPoint[] { new MPoint(137, 191), new MPoint(200, 150) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\gearbevel_sideways_right.png", CouplingMode.Right, new MPoint[] { new MPoint(137, 191), new MPoint(200, 150) })
            }));//uppdaterade feet

            // Key 6512 has the same counts, coupling modes and coordinates as 6511, so only the
            // image paths tell them apart. The next two keys, 6513 and 6514, each give four
            // sub-definitions that share one count. Their flat-view points lie on a single row,
            // such as y 227 for the 6513 top view, instead of the two-row layout used above.
            machines.Add(new MachineDef(6512, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical,-1, "shaft_train\\Gearbevel_upwards_side.png", CouplingMode.Right, new MPoint[] { new MPoint(71, 183), new MPoint(184,183) }),
                new MachineSubDef(Orientation.Horizontal, -1, "shaft_train\\Gearbevel_upwards_top.png", CouplingMode.Right, new MPoint[] { new MPoint(71,62), new MPoint(184,62), new MPoint(71,193),new MPoint(184,193) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\gearbevel_upwards_left.png", CouplingMode.Left, new MPoint[] { new MPoint(137, 191), new MPoint(200, 150) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\gearbevel_upwards_right.png", CouplingMode.Right, new MPoint[] { new MPoint(137, 191), new MPoint(200, 150) })
            }));//uppdaterade feet
			
			
			
			// pgt3 - 240 högt - visuella höjden 8 mindre än de andra!!!!
            machines.Add(new MachineDef(6513, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical,3, "shaft_train\\PGT1.png", CouplingMode.Right, new MPoint[] { new MPoint(40,231), new MPoint(113, 231), new MPoint(224,231)}),
                new MachineSubDef(Orientation.Horizontal, 3, "shaft_train\\PGT_top_movable.png", CouplingMode.Right, new MPoint[] { new MPoint(40,227), new MPoint(113, 227), new MPoint(224,227)}),
                new MachineSubDef(Orientation.Perspective,3, "shaft_ax3\\PGT1_3d_left.png", CouplingMode.Right, new MPoint[] { new MPoint(223, 183), new MPoint(169,217),new MPoint(127, 243)}),
                new MachineSubDef(Orientation.Perspective,3, "shaft_ax3\\PGT_movable_right.png", CouplingMode.Left, new MPoint[] { new MPoint(106,215), new MPoint(155,183), new MPoint(188,163)})
            }));
			
			// pgt5 - 240 högt - visuella höjden 8 mindre än de andra!!!!
            machines.Add(new MachineDef(6514, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical,2, "shaft_train\\PGT2.png", CouplingMode.Left, new MPoint[] { new MPoint(126,208), new MPoint(181, 208)}),
                new MachineSubDef(Orientation.Horizontal, 2, "shaft_train\\PGT_top_stationary.png", CouplingMode.Left, new MPoint[] { new MPoint(85,192), new MPoint(126, 192), new MPoint(181,192)}),
                new MachineSubDef(Orientation.Perspective,2, "shaft_ax3\\PGT2_3d_right.png", CouplingMode.Left, new MPoint[] { new MPoint(158, 165), new MPoint(178, 150)}),
                new MachineSubDef(Orientation.Perspective,2, "shaft_ax3\\PGT_stationary_left.png", CouplingMode.Right, new MPoint[] { new MPoint(175,200), new MPoint(143, 225)})
            }));

            // Key 6515 lists each of its four image paths twice. The first four entries have count
            // 0 and empty point arrays. The last four reuse the same paths, orientations and
            // coupling modes with count 2 and real points. So within this key, only the count
            // separates an entry from its twin.
            machines.Add(new MachineDef(6515, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical,0, "shaft_train\\Dubbdocka_side_right.png", CouplingMode.Right, new MPoint[0]),
                new MachineSubDef(Orientation.Horizontal,0, "shaft_train\\Dubbdocka_top.png", CouplingMode.Right, new MPoint[0]),
                new MachineSubDef(Orientation.Perspective,0, "shaft_ax3\\dubbdocka_left.png", CouplingMode.Left, new MPoint[0]),
                new MachineSubDef(Orientation.Perspective,0, "shaft_ax3\\dubbdocka_right.png", CouplingMode.Right, new MPoint[0]),
                new MachineSubDef(Orientation.Vertical,2, "shaft_train\\Dubbdocka_side_right.png", CouplingMode.Right, new MPoint[]{ new MPoint(70, 206), new MPoint(175, 206)}),
                new MachineSubDef(Orientation.Horizontal,2, "shaft_train\\Dubbdocka_top.png", CouplingMode.Right, new MPoint[]{ new MPoint(71, 62), new MPoint(184, 62), new MPoint(71, 193), new MPoint(184,193)  }), //209-101 =108, 108/2 = 54, 155 -54
                new MachineSubDef(Orientation.Perspective,2, "shaft_ax3\\dubbdocka_left.png", CouplingMode.Left, new MPoint[]{ new MPoint(137, 191), new MPoint(183,161)}),
                new MachineSubDef(Orientation.Perspective,2, "shaft_ax3\\dubbdocka_right.png", CouplingMode.Right, new MPoint[]{ new MPoint(225, 163), new MPoint(159,207)})
            }));

            // Key 6516 has the full 2, 3 and -1 set for every view. Here images named right use
            // CouplingMode.Left and images named left use CouplingMode.Right, the reverse of the
            // 6510 pairing, so the mode cannot be taken from the file name. The -1 side view sits
            // at y 230 while the others sit at 211. Top views list one row at y 232, so the number
            // of points equals the count.
            machines.Add(new MachineDef(6516, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical,2, "shaft_train\\turbin_side_inlet_2feet.png", CouplingMode.Right, new MPoint[] {new MPoint(31, 211), new MPoint(183,211)}),
                new MachineSubDef(Orientation.Vertical,3,"shaft_train\\turbin_side_inlet_3feet.png", CouplingMode.Right, new MPoint[] { new MPoint(33, 211), new MPoint(106,211), new MPoint(180,211)}),
                new MachineSubDef(Orientation.Vertical,-1, "shaft_train\\turbin_side_inlet_long.png", CouplingMode.Right, new MPoint[] {new MPoint(34, 230), new MPoint(181,230)}),
                new MachineSubDef(Orientation.Horizontal, 2, "shaft_train\\turbine_top_inlet_right_2feet.png", CouplingMode.Right, new MPoint[] { new MPoint(33, 232), new MPoint(180,232)}),
                new MachineSubDef(Orientation.Horizontal,3, "shaft_train\\turbine_top_inlet_right_3feet.png", CouplingMode.Right, new MPoint[] { new MPoint(33, 232), new MPoint(109, 232), new MPoint(180,232) }),
                new MachineSubDef(Orientation.Horizontal,-1, "shaft_train\\turbine_top_inlet_right_long.png", CouplingMode.Right, new MPoint[] { new MPoint(25,232 ),new MPoint(190,232) }),
                new MachineSubDef(Orientation.Perspective, 2, "shaft_ax3\\turbine_right_inlet_2feet.png", CouplingMode.Left, new MPoint[] { new MPoint(130, 193), new MPoint(203, 140) }),
                new MachineSubDef(Orientation.Perspective, 3, "shaft_ax3\\turbine_right_inlet_3feet.png", CouplingMode.Left, new MPoint[] { new MPoint(133, 193), new MPoint(168, 165), new MPoint(203, 140) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\turbine_right_inlet_long.png", CouplingMode.Left, new MPoint[] { new MPoint(133, 193), new MPoint(206, 137) }),
                new MachineSubDef(Orientation.Perspective, 2, "shaft_ax3\\turbine_left_inlet_2feet.png", CouplingMode.Right, new MPoint[] { new MPoint(130, 227), new MPoint(223, 159) }),
                new MachineSubDef(Orientation.Perspective, 3, "shaft_ax3\\turbine_left_inlet_3feet.png", CouplingMode.Right, new MPoint[] { new MPoint(133, 226), new MPoint(182, 192),  new MPoint(221, 160) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\turbine_left_inlet_long.png", CouplingMode.Right, new MPoint[] { new MPoint(127, 227), new MPoint(223, 158) })
                  //avstand 220-110= 110, 110/2 = 55, 164-55 =109
            }));

            // Key 6517 mirrors 6516 in shape, with twelve sub-definitions, single-row top views at
            // y 232, and right images paired with Left and left with Right. Its perspective list
            // names the left images first and the right images after. Its -1 side view stays at y
            // 211 instead of moving down as in 6516.
            machines.Add(new MachineDef(6517, new MachineSubDef[] {
                new MachineSubDef(Orientation.Vertical,2, "shaft_train\\turbin_side_outlet_2feet.png", CouplingMode.Right, new MPoint[] {new MPoint(30, 211), new MPoint(180,211)}),
                new MachineSubDef(Orientation.Vertical,3,"shaft_train\\turbin_side_outlet_3feet.png", CouplingMode.Right, new MPoint[] { new MPoint(30, 211), new MPoint(105,211), new MPoint(180,211)}),
                new MachineSubDef(Orientation.Vertical,-1, "shaft_train\\turbin_side_outlet_long.png", CouplingMode.Right, new MPoint[] {new MPoint(30, 211), new MPoint(185,211)}),
                new MachineSubDef(Orientation.Horizontal, 2, "shaft_train\\turbine_top_outlet_right_2feet.png", CouplingMode.Right, new MPoint[] { new MPoint(35, 232), new MPoint(180,232)}),
                new MachineSubDef(Orientation.Horizontal,3, "shaft_train\\turbine_top_outlet_right_3feet.png", CouplingMode.Right, new MPoint[] { new MPoint(33, 232), new MPoint(109, 232), new MPoint(180,232) }),
                new MachineSubDef(Orientation.Horizontal,-1, "shaft_train\\turbine_top_outlet_right_long.png", CouplingMode.Right, new MPoint[] { new MPoint(25,232 ),new MPoint(180,232) }),
                new MachineSubDef(Orientation.Perspective, 2, "shaft_ax3\\turbine_left_outlet_2feet.png", CouplingMode.Right, new MPoint[] {  new MPoint(128,225 ),new MPoint(221,160)}),
                new MachineSubDef(Orientation.Perspective, 3, "shaft_ax3\\turbine_left_outlet_3feet.png", CouplingMode.Right, new MPoint[] { new MPoint(130,228 ), new MPoint(180,192), new MPoint(220, 160) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\turbine_left_outlet_long.png", CouplingMode.Right, new MPoint[] { new MPoint(126,228 ), new MPoint(225,154) }),
                new MachineSubDef(Orientation.Perspective, 2, "shaft_ax3\\turbine_right_outlet_2feet.png", CouplingMode.Left, new MPoint[] { new MPoint(125, 195), new MPoint(201, 141) }),
                new MachineSubDef(Orientation.Perspective, 3, "shaft_ax3\\turbine_right_outlet_3feet.png", CouplingMode.Left, new MPoint[] {new MPoint(125, 193 ), new MPoint(165, 165),new MPoint(202, 141) }),
                new MachineSubDef(Orientation.Perspective, -1, "shaft_ax3\\turbine_right_outlet_long.png", CouplingMode.Left, new MPoint[] { new MPoint(127, 193), new MPoint(204, 136) })
                  //avstand 220-110= 110, 110/2 = 55, 164-55 =109
            }));

        }

    }
}
