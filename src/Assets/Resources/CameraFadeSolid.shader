// Placeholder for the CameraFadeSolid shader: the Unity project supplies the real one.
Shader "Meltatix/Camera Fade Solid" { SubShader { Pass { } } }
